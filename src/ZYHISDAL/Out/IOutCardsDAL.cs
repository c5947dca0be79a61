using System.Data;
using ZYHISModel;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊卡
    /// </summary>
    public interface IOutCardsDAL
    {
        /// <summary>
        /// 按卡号、卡类型、卡状态取卡，没有时为 null
        /// </summary>
        OutCards SelectOutCards(string outCardNo, int cardType, int cardStatus);

        bool InsertOutCards(OutCards outCards);

        /// <summary>
        /// 身份证号为 idCardNo 的有效患者的正常卡（OUT_CARD_NO、OUT_PAT_ID、CREATE_TIME …）
        /// </summary>
        DataSet SelectCardListByPatIdCardNo(string idCardNo);

        /// <summary>
        /// 按卡号、卡类型取身份证号为 patIdCardNo 的有效患者的正常卡，没有时为 null
        /// </summary>
        OutCards SelectOutCards(string outCardNo, int cardType, string patIdCardNo);

        /// <summary>
        /// 按卡ID取卡，没有时为 null
        /// </summary>
        OutCards SelectOutCardsById(decimal outCardId);

        /// <summary>
        /// 改卡状态（0 正常 2 已换卡）；患者的当前卡为原卡时改指 newOutCardId（不大于 0 时不改）
        /// </summary>
        bool UpdateCardStatus(decimal outCardId, int cardStatus, decimal newOutCardId);

        /// <summary>
        /// 按卡ID取卡，没有时为 null
        /// </summary>
        OutCards SelectOutCards(decimal outCardId);

        /// <summary>
        /// 按卡号、卡类型取最新的卡（不论状态），没有时为 null
        /// </summary>
        OutCards SelectOutCardsByNo(string outCardNo, int cardType);

        /// <summary>
        /// 改卡绑定的银行卡号
        /// </summary>
        bool UpdateSignBankCardCode(decimal outCardId, string bankCardNo);

        /// <summary>
        /// 绑定该银行卡的正常门诊卡，没有时为 null
        /// </summary>
        OutCards SelectOutCardsByBankCard(string bankCardNo);

        /// <summary>
        /// 建卡可收的费用项（表 OUT_CREATE_CARD_CHARGE，带收费项目名）
        /// </summary>
        DataSet SelectCreateCardCharge();

        /// <summary>
        /// 身份证号为 idCardNo 的有效患者的各张卡：OUT_PAT_ID、OUT_PAT_CODE、OUT_CARD_ID、OUT_CARD_NO、CARD_STATUS；正常卡在前，新卡在前
        /// </summary>
        DataSet SelectCardStatusByIdCard(string idCardNo);
    }
}

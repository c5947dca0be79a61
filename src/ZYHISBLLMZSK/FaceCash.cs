using System;
using ZYHISBLLComm;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLMZSK
{
    /// <summary>
    /// 门诊收款：卡业务
    /// </summary>
    public class FaceCash : AbstractBLL
    {
        public FaceCash(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 换卡：原卡须为正常卡，新卡号（同卡类型）不能已在用；新卡接过原卡的患者、账户与主卡标志，原卡置为已换卡（2），
        /// 患者的当前卡改为新卡。成功时 newCardId 为新卡ID；失败时 message 为原因
        /// </summary>
        public bool HuanKa(ref string message, string newOutCardNo, decimal oldOutCardId, string selCash, string blancePay, int newCardType,
            ref decimal newCardId, string changeCardFromWhere, string patInHosId, int reason, string paymentMethod)
        {
            ITransfer tran = new Transfer();
            IOutCardsDAL dal = GetDALInstance<IOutCardsDAL>(tran);
            OutCards oldCard = dal.SelectOutCardsById(oldOutCardId);
            if (oldCard == null || oldCard.CardStatus != 0)
            {
                message = "原卡不存在或不是正常卡！";
                return false;
            }
            if (string.IsNullOrEmpty(newOutCardNo) || dal.SelectOutCards(newOutCardNo, newCardType, 0) != null)
            {
                message = "新卡号为空或已在使用！";
                return false;
            }
            OutCards newCard = new OutCards
            {
                OutCardNo = newOutCardNo,
                CardType = newCardType,
                OutPatId = oldCard.OutPatId,
                PatAccountId = oldCard.PatAccountId,
                HospitalId = oldCard.HospitalId,
                IsMasterCard = oldCard.IsMasterCard,
                CreateOperatorId = hisDataObj.UserSysId,
                CreateTime = hisDataObj.DateTimeNow
            };
            tran.LastOperationSuccess = dal.InsertOutCards(newCard);
            if (tran.LastOperationSuccess)
            {
                newCardId = dal.SelectOutCards(newOutCardNo, newCardType, 0).OutCardId;
                tran.LastOperationSuccess = dal.UpdateCardStatus(oldOutCardId, 2, newCardId);
            }
            return tran.ExecuteAll();
        }
    }
}

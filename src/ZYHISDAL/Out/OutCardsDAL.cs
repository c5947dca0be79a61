/*
 * Reads and updates outpatient cards, often joined to OUT_PAT to match a patient's ID card number
 * and skip voided patients. Several single-card lookups order by OUT_CARD_ID descending, so the
 * newest matching card comes first. Card replacement moves patients onto the new card before
 * changing the old card's status.
 */
using System.Data;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊卡（表 OUT_CARDS）
    /// </summary>
    public class OutCardsDAL : AbstractDAL, IOutCardsDAL
    {
        public OutCardsDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public OutCards SelectOutCards(string outCardNo, int cardType, int cardStatus)
        {
            return First<OutCards>(Query("SELECT * FROM OUT_CARDS WHERE OUT_CARD_NO = @p0 AND CARD_TYPE = @p1 AND CARD_STATUS = @p2 ORDER BY OUT_CARD_ID DESC",
                outCardNo, cardType, cardStatus));
        }

        public bool InsertOutCards(OutCards outCards)
        {
            // The extra name/value pair supplies FLAG_MASTER_CARD from IsMasterCard.
            return Insert("OUT_CARDS", outCards, "FLAG_MASTER_CARD", outCards.IsMasterCard) > 0;
        }

        public DataSet SelectCardListByPatIdCardNo(string idCardNo)
        {
            return Query("SELECT C.* FROM OUT_CARDS C JOIN OUT_PAT P ON P.OUT_PAT_ID = C.OUT_PAT_ID"
                + " WHERE P.PAT_IDCARD = @p0 AND P.FLAG_INVALID = 0 AND C.CARD_STATUS = 0", idCardNo);
        }

        public OutCards SelectOutCards(string outCardNo, int cardType, string patIdCardNo)
        {
            // Matches only status-0 cards of non-voided patients. Unlike the status overload
            // above, this query has no ORDER BY.
            return First<OutCards>(Query("SELECT C.* FROM OUT_CARDS C JOIN OUT_PAT P ON P.OUT_PAT_ID = C.OUT_PAT_ID"
                + " WHERE C.OUT_CARD_NO = @p0 AND C.CARD_TYPE = @p1 AND P.PAT_IDCARD = @p2 AND P.FLAG_INVALID = 0 AND C.CARD_STATUS = 0",
                outCardNo, cardType, patIdCardNo));
        }

        public OutCards SelectOutCardsById(decimal outCardId)
        {
            return First<OutCards>(Query("SELECT * FROM OUT_CARDS WHERE OUT_CARD_ID = @p0", outCardId));
        }

        public bool UpdateCardStatus(decimal outCardId, int cardStatus, decimal newOutCardId)
        {
            // When newOutCardId is above 0, every patient row on the old card moves to the new
            // card, and OUT_PAT_CODE takes the new card's number (NULL if no such card exists). A
            // value of zero or less leaves patients untouched.
            if (newOutCardId > 0)
            {
                Execute("UPDATE OUT_PAT SET OUT_CARD_ID = @p1, OUT_PAT_CODE = (SELECT OUT_CARD_NO FROM OUT_CARDS WHERE OUT_CARD_ID = @p1) WHERE OUT_CARD_ID = @p0", outCardId, newOutCardId);
            }
            // The result reflects only this status change, not the patient update above.
            return Execute("UPDATE OUT_CARDS SET CARD_STATUS = @p1 WHERE OUT_CARD_ID = @p0", outCardId, cardStatus) > 0;
        }

        public OutCards SelectOutCards(decimal outCardId)
        {
            return SelectOutCardsById(outCardId);
        }

        public OutCards SelectOutCardsByNo(string outCardNo, int cardType)
        {
            // Matches cards of any status, newest first.
            return First<OutCards>(Query("SELECT * FROM OUT_CARDS WHERE OUT_CARD_NO = @p0 AND CARD_TYPE = @p1 ORDER BY OUT_CARD_ID DESC", outCardNo, cardType));
        }

        public bool UpdateSignBankCardCode(decimal outCardId, string bankCardNo)
        {
            return Execute("UPDATE OUT_CARDS SET SIGN_BANK_CARD_CODE = @p1 WHERE OUT_CARD_ID = @p0", outCardId, bankCardNo) > 0;
        }

        public OutCards SelectOutCardsByBankCard(string bankCardNo)
        {
            return First<OutCards>(Query("SELECT * FROM OUT_CARDS WHERE SIGN_BANK_CARD_CODE = @p0 AND CARD_STATUS = 0 ORDER BY OUT_CARD_ID DESC", bankCardNo));
        }

        public DataSet SelectCreateCardCharge()
        {
            // The inner join drops configured items whose CHARGE_ID has no CHARGE_PRICE row.
            return Query("SELECT C.AUTO_ID, C.CHARGE_ID, P.CHARGE_NAME, C.QUANTITY, C.AUTO_SELECTED, P.PRICE FROM OUT_CREATE_CARD_CHARGE C"
                + " JOIN CHARGE_PRICE P ON P.CHARGE_ID = C.CHARGE_ID ORDER BY C.AUTO_ID");
        }

        public DataSet SelectCardStatusByIdCard(string idCardNo)
        {
            // Includes cards of every status. Sorting by CARD_STATUS and then OUT_CARD_ID
            // descending puts the lowest status first and newer cards first within each status.
            return Query("SELECT P.OUT_PAT_ID, P.OUT_PAT_CODE, C.OUT_CARD_ID, C.OUT_CARD_NO, C.CARD_STATUS FROM OUT_PAT P JOIN OUT_CARDS C ON C.OUT_PAT_ID = P.OUT_PAT_ID"
                + " WHERE P.PAT_IDCARD = @p0 AND P.FLAG_INVALID = 0 ORDER BY C.CARD_STATUS, C.OUT_CARD_ID DESC", idCardNo);
        }
    }
}

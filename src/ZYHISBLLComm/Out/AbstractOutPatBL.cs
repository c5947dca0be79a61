/*
 * Base class for outpatient patient logic, reading patients, cards and invoices through data-layer
 * interfaces. AddNewOutPatient writes a new patient's account, then the patient, then the card,
 * and for a known patient only the card; the find-or-create rule CheckPatInfoAndCreatePat is left
 * to subclasses. Both constructors just hand their arguments to AbstractBLL.
 */
using System.Data;
using ZYHISDAL.Charge;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm.Out
{
    /// <summary>
    /// 门诊患者业务基类：取患者、取卡、建档
    /// </summary>
    public abstract class AbstractOutPatBL : AbstractBLL
    {
        protected AbstractOutPatBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        protected AbstractOutPatBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 按ID取患者（flagInvalid：0 只取有效），没有时为 null
        /// </summary>
        public OutPAT GetOutPat(decimal outPatId, int flagInvalid)
        {
            return GetDALInstance<IOutPatDAL>().SelectOutPat(outPatId, flagInvalid);
        }

        /// <summary>
        /// 按ID取有效患者，没有时为 null
        /// </summary>
        public OutPAT GetOutPat(decimal outPatId)
        {
            // Same as GetSingleOutPATById: both ask for valid patients only (flag 0).
            return GetOutPat(outPatId, 0);
        }

        /// <summary>
        /// 按ID取有效患者，没有时为 null
        /// </summary>
        public OutPAT GetSingleOutPATById(decimal outPatId)
        {
            return GetOutPat(outPatId, 0);
        }

        /// <summary>
        /// 按卡号、卡类型、卡状态取卡，没有时为 null
        /// </summary>
        public OutCards GetOutCards(string outCardNo, int cardType, int cardStatus)
        {
            return GetDALInstance<IOutCardsDAL>().SelectOutCards(outCardNo, cardType, cardStatus);
        }

        /// <summary>
        /// 建档：isNewPat 为 true 时写入新患者（没有账户的先开账户），再写入卡；patList 为附加列表，各调用方均传空表
        /// </summary>
        public bool AddNewOutPatient(OutPAT outPat, OutCards outCards, DataTable patList, bool isNewPat)
        {
            // With isNewPat false the patient row is left untouched and only the card is inserted,
            // so outCards must already carry the patient's ID and account.
            if (isNewPat)
            {
                // An account is opened only when the patient has none (ID 0 or below, e.g. -1),
                // and its new ID is copied to the card so patient and card share it.
                if (outPat.PatAccountId <= 0)
                {
                    outPat.PatAccountId = GetDALInstance<IPatAccountDAL>().InsertPatAccount(outPat.OutPatId);
                    outCards.PatAccountId = outPat.PatAccountId;
                }
                // A failed patient insert stops here, so no card is written for a patient that was
                // not saved.
                if (!GetDALInstance<IOutPatDAL>().InsertOutPat(outPat))
                {
                    return false;
                }
            }
            return GetDALInstance<IOutCardsDAL>().InsertOutCards(outCards);
        }

        /// <summary>
        /// 有效门诊患者的入院所需信息，没有时为空表
        /// </summary>
        public DataTable LoadOutPatByOutPatIdNew(decimal outPatId)
        {
            return GetDALInstance<IOutPatDAL>().SelectOutPatByOutPatIdNew(outPatId);
        }

        /// <summary>
        /// 患者ID（不为 "-1"）给出时取该患者；否则按卡、身份证找患者，都没有时建档
        /// </summary>
        public abstract OutPAT CheckPatInfoAndCreatePat(string cardNo, string idCardNo, string cardType, string patName, string telphone, string birthDate,
            string sexId, string nationId, string address, string company, string outPatId);

        /// <summary>
        /// 按发票ID取发票，没有时为 null
        /// </summary>
        public OutChargeMain getInvoiceMainInfo(decimal invoiceId)
        {
            return GetDALInstance<IOutChargeMainDAL>().SelectChargeMainById(invoiceId);
        }

        /// <summary>
        /// 按卡ID取卡，没有时为 null
        /// </summary>
        public OutCards GetOutCards(decimal outCardId)
        {
            // Overload by card ID, unlike the one above that matches card number, type and status.
            return GetDALInstance<IOutCardsDAL>().SelectOutCards(outCardId);
        }
    }
}

/*
 * Inpatient administration logic. It issues inpatient numbers and deposit codes from named serials
 * and answers admission and discharge counts. It also runs the multi-table writes for admission
 * and deposits, each inside its own Transfer. Admission for new and returning patients both go
 * through SavePatInHos. Deposits are paid with AddNewPrepayRecord and cancelled with
 * InvalidPrepayRecoed, which writes a reversing record under the same code and links the original
 * to it. Writes end in ExecuteAll, and paths that hit an exception roll back.
 */
using System;
using ZYHISBLLComm;
using ZYHISDAL;
using ZYHISDAL.In;
using ZYHISModel;
using ZYUtilTools;
using System.Data;

namespace ZYHISBLLZYGL
{
    /// <summary>
    /// 住院管理：住院号、入院登记、在院与出院次数、预交金（押金）
    /// </summary>
    public class FaceIn : AbstractBLL
    {
        public FaceIn(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 新的住院号：按号类（"2" 住院号）各自流水，8 位
        /// </summary>
        public string GetInPatCodes(string codeType)
        {
            // Each code type has its own serial. The format only sets a minimum of 8 digits, so
            // serial 123 gives "00000123" and a 9-digit serial keeps all 9.
            return GetDALInstance<ICreateSerial>().GetNewSerial("PAT_IN_HOS_CODE_" + codeType).ToString("00000000");
        }

        /// <summary>
        /// 住院患者在院的入院记录数
        /// </summary>
        public int GetInHospitalCount(decimal inPatId)
        {
            return GetDALInstance<IInPatsDAL>().SelectInHospitalCount(inPatId);
        }

        /// <summary>
        /// 出院病案，没有时为 null
        /// </summary>
        public PatInHospital GetPatOutHospital(decimal patInHosId)
        {
            return GetDALInstance<IInPatsDAL>().SelectPatOutHospital(patInHosId);
        }

        /// <summary>
        /// 住院患者的出院次数
        /// </summary>
        public int GetOutHospitalCount(decimal inPatId)
        {
            return GetDALInstance<IInPatsDAL>().SelectOutHospitalCount(inPatId);
        }

        /// <summary>
        /// 住院号的出院次数
        /// </summary>
        public int GetOutHospitalCount(string patInHosCode)
        {
            return GetDALInstance<IInPatsDAL>().SelectOutHospitalCountByCode(patInHosCode);
        }

        /// <summary>
        /// 住院患者变更日志记下的治疗次数
        /// </summary>
        public int GetInPatChangeLog(decimal inPatId)
        {
            return GetDALInstance<IInPatsDAL>().SelectInPatChangeLogTreatTimes(inPatId);
        }

        /// <summary>
        /// 住院号已登记的入院次数
        /// </summary>
        public int GetPatInHospitalLog(string patInHosCode)
        {
            return GetDALInstance<IInPatsDAL>().SelectPatInHospitalCountByCode(patInHosCode);
        }

        /// <summary>
        /// 新住院患者入院登记：写入住院患者、入院记录与入院扩展信息（一个事务）。isBaby 时入院记录的母亲为 motherPatInHosId。
        /// 成功返回 ""，backValue 为新的入院ID；失败返回原因
        /// </summary>
        public string AddNewInPats(ParamInPats paramInPats, bool isBaby, out string backValue, decimal motherPatInHosId)
        {
            if (isBaby)
            {
                // Set before saving so the inserted admission row carries the mother's admission
                // ID.
                paramInPats.PatInHospitalModel.PatMotherId = motherPatInHosId;
            }
            return SavePatInHos(paramInPats, true, out backValue);
        }

        /// <summary>
        /// 已有住院患者再次入院：修改住院患者，写入新的入院记录与入院扩展信息（一个事务）。返回同 AddNewInPats
        /// </summary>
        public string AddNewInPatsByEdit(ParamInPats paramInPats, bool isBaby, out string backValue)
        {
            return SavePatInHos(paramInPats, false, out backValue);
        }

        /// <summary>
        /// Order matters here. A new patient gets IN_PAT_ID from the serial before its insert. The
        /// admission row then takes that InPatId and a fresh PAT_IN_HOS_ID, and the extended row
        /// takes the same PatInHosId. The &amp;&amp; chain stops at the first failed step, so later
        /// inserts are skipped, and ExecuteAll decides the outcome. backValue stays "" on every
        /// failure path.
        /// </summary>
        private string SavePatInHos(ParamInPats paramInPats, bool isNewInPat, out string backValue)
        {
            backValue = "";
            Transfer tran = new Transfer();
            try
            {
                IInPatsDAL dal = GetDALInstance<IInPatsDAL>(tran);
                ICreateSerial serial = GetDALInstance<ICreateSerial>(tran);
                InPats inPats = paramInPats.InPatsModel;
                PatInHospital patIn = paramInPats.PatInHospitalModel;
                PatInHosExtended extended = paramInPats.PatInHosExtendedModel;
                if (isNewInPat)
                {
                    inPats.InPatId = serial.GetNewSerial("IN_PAT_ID");
                    tran.LastOperationSuccess = dal.InsertInPats(inPats);
                }
                else
                {
                    // Returning patient: the InPatId already in the model is kept, and the row is
                    // updated instead of inserted.
                    tran.LastOperationSuccess = dal.UpdateInPats(inPats);
                }
                patIn.InPatId = inPats.InPatId;
                patIn.PatInHosId = serial.GetNewSerial("PAT_IN_HOS_ID");
                extended.PatInHosId = patIn.PatInHosId;
                tran.LastOperationSuccess = tran.LastOperationSuccess && dal.InsertPatInHospital(patIn, inPats.OutPatId)
                    && dal.InsertPatInHosExtended(extended) && dal.InsertInPatChangeLog(inPats.InPatId, inPats.TreatTimes, hisDataObj.UserSysId, hisDataObj.DateTimeNow);
                if (!tran.ExecuteAll())
                {
                    return "入院登记保存失败";
                }
                backValue = patIn.PatInHosId.ToString();
                return "";
            }
            catch (Exception ex)
            {
                // An exception from any serial or DAL call rolls the transaction back, and its
                // message becomes the returned reason.
                tran.RollbackTran();
                return ex.Message;
            }
        }

        /// <summary>
        /// 交押金：押金单号为 OrderNo 开头的 10 位数字；写入押金及其支付，入院押金合计随之增加。成功返回 ""，否则为原因
        /// </summary>
        public string AddNewPrepayRecord(ParamPrepay paramPrepay)
        {
            PrepayRecord record = paramPrepay.PrepayRecordModel;
            Transfer tran = new Transfer();
            IPrepayDAL dal = GetDALInstance<IPrepayDAL>(tran);
            try
            {
                // The code is generated before the insert so the stored record carries it. The
                // payment rows then attach to the PrepayId returned by InsertPrepayRecord, and an
                // empty payment list inserts none.
                record.PrepayCode = NewPrepayCode(record.OrderNo);
                record.PrepayId = dal.InsertPrepayRecord(record);
                foreach (PrepayPaymentRecord payment in paramPrepay.PrepayPaymentRecordList)
                {
                    dal.InsertPrepayPaymentRecord(record.PrepayId, payment);
                }
                // A false result means the admission total was not updated. Throwing here routes
                // through the catch, which rolls back everything written so far and returns a
                // message naming the admission ID.
                if (!dal.AddTotalPrepay(record.PatInHosId, record.Amount))
                {
                    throw new Exception("入院记录" + record.PatInHosId + "不存在");
                }
            }
            catch (Exception ex)
            {
                tran.RollbackTran();
                return ex.Message;
            }
            return tran.ExecuteAll() ? "" : "提交失败";
        }

        /// <summary>
        /// 押金记录及其支付，没有时为 null
        /// </summary>
        public ParamPrepay GetPrepayRecordByPrepayId(decimal prepayId)
        {
            IPrepayDAL dal = GetDALInstance<IPrepayDAL>();
            PrepayRecord record = dal.SelectPrepayRecord(prepayId);
            if (record == null)
            {
                return null;
            }
            ParamPrepay paramPrepay = new ParamPrepay { PrepayRecordModel = record };
            // Payment rows are copied field by field. A null CARD_CODE or BUSINESS_NO becomes an
            // empty string through ToString.
            foreach (DataRow dr in dal.SelectPrepayPaymentRecord(prepayId).Tables[0].Rows)
            {
                paramPrepay.PrepayPaymentRecordList.Add(new PrepayPaymentRecord
                {
                    PayTypeId = Convert.ToInt32(dr["PAY_TYPE_ID"]),
                    Amount = Convert.ToDecimal(dr["AMOUNT"]),
                    CardCode = dr["CARD_CODE"].ToString(),
                    BusinessNo = dr["BUSINESS_NO"].ToString()
                });
            }
            return paramPrepay;
        }

        /// <summary>
        /// 作废押金 prepayId：写入冲回记录（paramPrepay，支付为原支付的负数），原记录记下冲回它的记录，押金合计随之减少。
        /// 返回 "0" 成功，"1" 原押金没有单据号，"2" 原押金已作废或不存在，"3" 写入冲回记录失败
        /// </summary>
        public string InvalidPrepayRecoed(decimal prepayId, ParamPrepay paramPrepay)
        {
            // The original is read outside the transaction. The checks run in this order, so a
            // missing record returns "2" before the code check that returns "1".
            IPrepayDAL check = GetDALInstance<IPrepayDAL>();
            PrepayRecord origin = check.SelectPrepayRecord(prepayId);
            if (origin == null)
            {
                return "2";
            }
            if (string.IsNullOrEmpty(origin.PrepayCode))
            {
                return "1";
            }
            Transfer tran = new Transfer();
            IPrepayDAL dal = GetDALInstance<IPrepayDAL>(tran);
            PrepayRecord record = paramPrepay.PrepayRecordModel;
            try
            {
                // The reversing record reuses the original's code, so both records share one
                // deposit number.
                record.PrepayCode = origin.PrepayCode;
                record.PrepayId = dal.InsertPrepayRecord(record);
                foreach (PrepayPaymentRecord payment in paramPrepay.PrepayPaymentRecordList)
                {
                    // Each payment is copied into a new object with its amount negated, so a
                    // payment of 500 is stored as -500 and the caller's list is left unchanged.
                    dal.InsertPrepayPaymentRecord(record.PrepayId, new PrepayPaymentRecord { PayTypeId = payment.PayTypeId, Amount = -payment.Amount, CardCode = payment.CardCode, BusinessNo = payment.BusinessNo });
                }
                dal.AddTotalPrepay(record.PatInHosId, record.Amount);
            }
            catch (Exception)
            {
                tran.RollbackTran();
                return "3";
            }
            // Links the original to its reversal by ID. If that update touches no row, the whole
            // reversal is rolled back and "2" is returned.
            if (!dal.UpdatePrepayIdBack(prepayId, record.PrepayId))
            {
                tran.RollbackTran();
                return "2";
            }
            return tran.ExecuteAll() ? "0" : "3";
        }

        /// <summary>
        /// 入院的押金记录
        /// </summary>
        public DataSet GetPrepayRecordDsByHosId(decimal patInHosId)
        {
            return GetDALInstance<IPrepayDAL>().SelectPrepayRecordByPatInHosId(patInHosId);
        }

        /// <summary>
        /// 押金记录的支付
        /// </summary>
        public DataSet GetPrepayRecoedByPrepayId(decimal prepayId)
        {
            return GetDALInstance<IPrepayDAL>().SelectPrepayPaymentRecord(prepayId);
        }

        /// <summary>
        /// orderNo 开头、序列 PREPAY_CODE 补足的 10 位押金单号
        /// </summary>
        private string NewPrepayCode(int orderNo)
        {
            // The serial fills out the remaining digits of 10. For example, orderNo 3 and serial
            // 42 give "3" + "000000042" = "3000000042".
            string head = orderNo.ToString();
            return head + GetDALInstance<ICreateSerial>().GetNewSerial("PREPAY_CODE").ToString().PadLeft(10 - head.Length, '0');
        }
    }
}

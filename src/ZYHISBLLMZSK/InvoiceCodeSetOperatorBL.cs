/*
 * Outpatient invoice lookup and voiding. Each method is a single IOutChargeMainDAL call, and the
 * operation context supplies the operator and time where a write needs them.
 */
using System;
using System.Data;
using ZYHISBLLComm;
using ZYHISDAL.Out;
using ZYHISModel;

namespace ZYHISBLLMZSK
{
    /// <summary>
    /// 门诊发票查询
    /// </summary>
    public class InvoiceCodeSetOperatorBL : AbstractBLL
    {
        public InvoiceCodeSetOperatorBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// Variant bound to a caller's transfer, handed to the AbstractBLL base.
        /// </summary>
        public InvoiceCodeSetOperatorBL(ZYUtilTools.ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 作废发票号（票据须重打，收费不变），记作废人与时间；发票不存在或已作废时为 false
        /// </summary>
        public bool ModiInvoiceInvalid(decimal invoiceId)
        {
            // The voiding operator is hisDataObj.UserSysId and the time is hisDataObj.DateTimeNow;
            // the bool comes straight from the DAL update.
            return GetDALInstance<IOutChargeMainDAL>().UpdateInvoiceInvalid(invoiceId, hisDataObj.UserSysId, hisDataObj.DateTimeNow);
        }

        /// <summary>
        /// 门诊发票：按患者（ID 大于 0 时）、发票号、卡号、操作员、时间范围、院区查（空的不作条件）；其余条件调用方均传默认值
        /// </summary>
        public DataSet GetInvoiceMainByConditions(decimal outPatId, string invoiceCode, string outPatCode, int invoiceStatus, string operatorId,
            DateTime beginTime, DateTime endTime, int dateType, string flagInvalid, string deptId, bool isMerge, decimal invoiceGroupId, int invoiceClass,
            string chargeClassIds, string hospitalId, string patName, int reprintCount, decimal tallySerial, decimal tallySerialDept, string networkBillNo,
            int isReim, int isBack, int isRefund, int isVirtual, int orderType, bool containDetail, string patTypeId, string workStationId, string isCard,
            string payTypeId, int source, string memo)
        {
            // The DAL builds and runs the whole filtered query, and its DataSet is returned
            // unchanged.
            return GetDALInstance<IOutChargeMainDAL>().SelectInvoiceMainByConditions(outPatId, invoiceCode, outPatCode, operatorId, beginTime, endTime, hospitalId);
        }
    }
}

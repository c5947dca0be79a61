/*
 * Handles inpatient refunds. Drug refunds go to the pharmacy by linking each request to the
 * dispense detail of the refunded charge; the refund type and pending requests can also be read.
 * All DAL calls run on the constructor's transfer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ZYHISDAL.Charge;
using ZYHISDAL.Order;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 住院退费（退费申请 IN_REFUND_RECORD）
    /// </summary>
    public class BackChargeBL : AbstractBLL
    {
        public BackChargeBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public BackChargeBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 退药申请处理：所退费用是药房发出的，申请记上其发药明细，交药房退药；isExecAffirm 时记执行科室已确认
        /// </summary>
        public void SendaryPharmacyBackDrug(IList<decimal> refundIds, bool isExecAffirm)
        {
            IBackChargeDAL backChargeDAL = GetDALInstance<IBackChargeDAL>();
            IDispenseDAL dispenseDAL = GetDALInstance<IDispenseDAL>();
            foreach (decimal refundId in refundIds)
            {
                InRefundRecord record = backChargeDAL.SelectInRefundRecordById(refundId);
                // A missing request, or a charge with no dispense detail, is skipped silently.
                // Only pharmacy-dispensed charges are linked, and the rest of the list still runs.
                DispenseDetail detail = record == null ? null : dispenseDAL.SelectDispenseDetailByInBillId(record.InBillId);
                if (detail != null)
                {
                    // The confirming user and time come from hisDataObj, so the context must be
                    // set before this call.
                    backChargeDAL.UpdateInRefundRecordDispense(refundId, detail.DispenseDetailId, isExecAffirm, hisDataObj.UserSysId, hisDataObj.DateTimeNow);
                }
            }
        }

        /// <summary>
        /// 科室的退费方式：5、8 科室确认后须住院处确认，7 及其他直接退费
        /// </summary>
        public string GetBackChargeType(string deptId)
        {
            // The DAL result is turned into text with ToString, so callers compare strings such as
            // "5".
            return GetDALInstance<IBackChargeDAL>().SelectBackChargeType(deptId).ToString();
        }

        /// <summary>
        /// 医嘱待确认的退费申请所退的费用：IN_BILL_ID
        /// </summary>
        public DataSet SelectRefundRecordByinOrdeerId(decimal inOrderId)
        {
            return GetDALInstance<IBackChargeDAL>().SelectRefundRecordByInOrderId(inOrderId);
        }

        /// <summary>
        /// 费用的待确认退费申请：REFUND_ID
        /// </summary>
        public DataSet GetRefundRecord(decimal inBillId)
        {
            return GetDALInstance<IBackChargeDAL>().SelectRefundRecordByInBillId(inBillId);
        }
    }
}

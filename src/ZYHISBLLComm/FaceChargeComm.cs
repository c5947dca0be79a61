using System;
using System.Collections.Generic;
using System.Data;
using ZYHISDAL.Charge;
using ZYHISDAL.COMM;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYHISModel.Charge;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 住院费用公共业务
    /// </summary>
    public class FaceChargeComm : AbstractBLL
    {
        public FaceChargeComm(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public FaceChargeComm(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 写入费用记录（金额 = 单价 × 数量，执行人、科室、时间取上下文）并计入患者费用合计
        /// </summary>
        public bool AddInBillRecord(IList<InBillRecord> inBillRecords)
        {
            IChargeDAL dal = GetDALInstance<IChargeDAL>();
            foreach (InBillRecord record in inBillRecords)
            {
                record.Amount = record.Price * record.Quantity;
                record.ExecNurseId = hisDataObj.UserSysId;
                record.ExecDeptId = hisDataObj.DeptId;
                record.CreateTime = hisDataObj.DateTimeNow;
                record.InBillId = dal.InsertInBillRecord(record);
                if (record.InBillId <= 0 || !dal.UpdatePatInHosCosts(record.PatInHosId, record.Amount))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 同上，记账后的记录留在 inBillRecords 中（带 IN_BILL_ID）
        /// </summary>
        public bool AddInBillRecord(ref IList<InBillRecord> inBillRecords)
        {
            return AddInBillRecord(inBillRecords);
        }

        public DataSet GetInBillRecordByOrderIds(IList<decimal> patInHosIds, IList<decimal> inOrderIds)
        {
            return GetDALInstance<IChargeDAL>().SelectInBillRecordByOrderIds(patInHosIds, inOrderIds);
        }

        /// <summary>
        /// 申请退费：每条发票明细（须是该患者的、所在发票未退）申请的数量加上已在申请中的不超过其数量；
        /// 全部合格才写入申请，并按体检组合项目（COL1）归集明细。不合格时 Error 说明原因，返回 false
        /// </summary>
        public bool RefundRequestForCharge(ReqBackCostParam param)
        {
            if (param.InvoiceAryy.Count == 0)
            {
                param.Error = "所申请的费用明细id为空！";
                return false;
            }
            IChargeDAL chargeDAL = GetDALInstance<IChargeDAL>();
            IOutRefundReqDAL reqDAL = GetDALInstance<IOutRefundReqDAL>();
            Dictionary<decimal, string> physical = new Dictionary<decimal, string>();
            foreach (KeyValuePair<decimal, decimal> item in param.InvoiceAryy)
            {
                DataTable detail = chargeDAL.SelectInvoiceDetailInfoByInvoiceDetailId(item.Key).Tables[0];
                if (detail.Rows.Count == 0 || Convert.ToDecimal(detail.Rows[0]["OUT_PAT_ID"]) != param.PatId)
                {
                    param.Error = "费用明细" + item.Key + "不是该患者的费用";
                    return false;
                }
                if (Convert.ToInt32(detail.Rows[0]["INVOICE_STATUS"]) != 0)
                {
                    param.Error = "费用明细" + item.Key + "所在发票已退费";
                    return false;
                }
                decimal requested = reqDAL.SelectReqQuantityByInvoiceDetailId(item.Key);
                if (item.Value <= 0 || item.Value + requested > Convert.ToDecimal(detail.Rows[0]["QUANTITY"]))
                {
                    param.Error = "费用明细" + item.Key + "申请退费数量超出可退数量";
                    return false;
                }
                string col1 = Convert.ToString(detail.Rows[0]["COL1"]);
                decimal combId = string.IsNullOrWhiteSpace(col1) ? -1 : Convert.ToDecimal(col1);
                physical[combId] = physical.ContainsKey(combId) ? physical[combId] + "," + item.Key : item.Key.ToString();
            }
            foreach (KeyValuePair<decimal, decimal> item in param.InvoiceAryy)
            {
                reqDAL.InsertOutRefundReq(item.Key, param.PatId, param.CardId, item.Value, hisDataObj.UserSysId, hisDataObj.DeptId, hisDataObj.HospitalId);
            }
            param.PhysicalArray = physical;
            return true;
        }

        /// <summary>
        /// 取消患者发票明细申请中的退费申请；一条也没有取消时 Error 说明，返回 false
        /// </summary>
        public bool CancelRefundRequest(ReqBackCostParam param)
        {
            int cancelled = 0;
            IOutRefundReqDAL reqDAL = GetDALInstance<IOutRefundReqDAL>();
            foreach (decimal invoiceDetailId in param.InvoiceAryy.Keys)
            {
                cancelled += reqDAL.CancelOutRefundReqByInvoiceDetailId(invoiceDetailId, param.PatId, hisDataObj.UserSysId);
            }
            if (cancelled == 0)
            {
                param.Error = "没有申请中的退费";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 是否挂号 VIP 患者：患者有效的挂号中，挂号费发票含此发票明细的挂号类别是 VIP
        /// </summary>
        public bool CheckOutPatIsVip(string invoiceDetailId, string outPatId)
        {
            return GetDALInstance<IRegisterDAL>().SelectVipRegisterCountByInvoiceDetailId(Convert.ToDecimal(invoiceDetailId), Convert.ToDecimal(outPatId)) > 0;
        }

        /// <summary>
        /// 入院在日期范围内的计费记录（日期为空不作条件）
        /// </summary>
        public DataSet GetInBillRecordInfo(decimal patInHosId, string beginDate, string endDate)
        {
            return GetDALInstance<IChargeDAL>().SelectInBillRecordByPatInHosId(patInHosId, beginDate, endDate);
        }

        /// <summary>
        /// 患者医嘱（ID 逗号分隔）可退的费用（未退费且未申请退费）
        /// </summary>
        public DataSet GetInBillRecordsToRefund(decimal patInHosId, string inOrderIds)
        {
            return GetDALInstance<IChargeDAL>().SelectInBillRecordsToRefund(patInHosId, inOrderIds);
        }

        /// <summary>
        /// 费用记录，没有时为 null
        /// </summary>
        public InBillRecord getInBillRecordById(decimal inBillId)
        {
            return GetDALInstance<IChargeDAL>().SelectInBillRecordByInBillID(inBillId);
        }

        /// <summary>
        /// 患者一条医嘱的费用记录
        /// </summary>
        public DataSet GetInBillRecordByOrderId(decimal patInHosId, decimal inOrderId)
        {
            return GetInBillRecordByOrderIds(new List<decimal> { patInHosId }, new List<decimal> { inOrderId });
        }

        /// <summary>
        /// 医嘱数量与已计费数量：IN_ORDER_ID、ORDER_QUANTITY、BILL_QUANTITY
        /// </summary>
        public DataSet GetInBillQuantityByInOrderId(decimal patInHosId, string inOrderIds)
        {
            return GetDALInstance<IChargeDAL>().SelectInBillQuantityByInOrderId(patInHosId, inOrderIds);
        }

        /// <summary>
        /// 置条码打印标志（1 门诊发票明细，2 住院医嘱的费用），返回改到的行数
        /// </summary>
        public int UpdateFlagBarCode(int billType, string ids)
        {
            return GetDALInstance<IChargeDAL>().UpdateFlagBarCode(billType, ids);
        }

        /// <summary>
        /// 收费项目，没有时为 null
        /// </summary>
        public ChargePrice GetChargePriceById(decimal chargeId)
        {
            return GetDALInstance<IChargePriceDAL>().SelectChargePriceById(chargeId);
        }
    }
}

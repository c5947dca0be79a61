using System.Collections.Generic;
using System.Data;
using ZYHISModel;

namespace ZYHISDAL.Charge
{
    /// <summary>
    /// 住院费用（IN_BILL_RECORD）与患者费用合计（PAT_IN_HOSPITAL.TOTAL_COSTS）
    /// </summary>
    public interface IChargeDAL
    {
        /// <summary>
        /// 写费用记录，返回 IN_BILL_ID
        /// </summary>
        decimal InsertInBillRecord(InBillRecord record);

        /// <summary>
        /// 没有时为 null
        /// </summary>
        InBillRecord SelectInBillRecordByInBillID(decimal inBillId);

        /// <summary>
        /// 患者预交金余额（预交金合计减费用合计），患者不在院时为 null
        /// </summary>
        decimal? SelectPrepayLeft(decimal patInHosId);

        /// <summary>
        /// 患者费用合计加上 amount
        /// </summary>
        bool UpdatePatInHosCosts(decimal patInHosId, decimal amount);
    

        DataSet SelectInBillRecordByOrderIds(IList<decimal> patInHosIds, IList<decimal> inOrderIds);

        /// <summary>
        /// 按费用记录重算患者的费用合计
        /// </summary>
        bool UpdatePatInHosCostsByBills(decimal patInHosId);

        /// <summary>
        /// 患者未作废、尚未记账的正式医嘱金额合计
        /// </summary>
        decimal SelectUnbilledOrderTotal(decimal patInHosId);

        /// <summary>
        /// 指定正式医嘱的金额合计
        /// </summary>
        decimal SelectInOrderTotal(decimal patInHosId, string inOrderIds);

        /// <summary>
        /// 指定主医嘱中医生医嘱的金额合计
        /// </summary>
        decimal SelectDocOrderTotal(decimal patInHosId, string orderMainIds);

        /// <summary>
        /// 门诊发票明细（OUT_CHARGE_CURE 的列）及其发票状态 INVOICE_STATUS
        /// </summary>
        DataSet SelectInvoiceDetailInfoByInvoiceDetailId(decimal invoiceDetailId);

        /// <summary>
        /// 住院医嘱（ID 逗号分隔）的费用记录：IN_BILL_ID、IN_ORDER_ID、CHARGE_PRICE_ID、CHARGE_PRICE_NAME、PRICE、QUANTITY、AMOUNT、PREFER_AMOUNT、GET_AMOUNT（空时为金额减优惠）
        /// </summary>
        DataSet SelectInBillRecordByInOrderId(string inOrderIds);

        /// <summary>
        /// 入院在日期范围内（为空不作条件）的计费记录：表 0 应收合计 ALL_AMOUNT；表 1 明细（计费记录的列及 GET_AMOUNT 应收、IN_PAT_NAME、
        /// CHARGE_CLASS_NAME、IN_DEPT_NAME 在院科室、SPEC、UNIT_NAME、DEPT_NAME 执行科室、PAT_IN_HOS_CODE、CHARGE_CODE 及发票、核算、病案、收入、财务项目的编码与名称）
        /// </summary>
        DataSet SelectInBillRecordByPatInHosId(decimal patInHosId, string beginDate, string endDate);

        /// <summary>
        /// 门诊发票明细（诊疗与药品，ID 逗号隔开）的金额合计
        /// </summary>
        decimal SelectInvoiceDetailAmount(string invoiceDetailIds);

        /// <summary>
        /// 患者医嘱（ID 逗号分隔）未退、未申请退的正数费用：IN_BILL_ID、IN_ORDER_ID、CHARGE_PRICE_ID、CHARGE_PRICE_NAME、SPEC、CHARGE_UNIT、
        /// QUANTITY、PRICE、AMOUNT、PREFER_AMOUNT、GET_AMOUNT、EXEC_DEPT_ID、ORDER_DOC_ID、NURSE_DEPT_ID
        /// </summary>
        DataSet SelectInBillRecordsToRefund(decimal patInHosId, string inOrderIds);

        /// <summary>
        /// 医嘱数量与已计费数量：IN_ORDER_ID、ORDER_QUANTITY、BILL_QUANTITY
        /// </summary>
        DataSet SelectInBillQuantityByInOrderId(decimal patInHosId, string inOrderIds);

        /// <summary>
        /// 置条码打印标志：billType 1 门诊发票明细（INVOICE_DETAIL_ID），2 住院医嘱（IN_ORDER_ID）的费用；返回改到的行数
        /// </summary>
        int UpdateFlagBarCode(int billType, string ids);
    }
}

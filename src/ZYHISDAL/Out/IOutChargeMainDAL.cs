using System.Data;
using ZYHISModel;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊发票（OUT_CHARGE_MAIN）及其支付（OUT_CHARGE_PAY）
    /// </summary>
    public interface IOutChargeMainDAL
    {
        /// <summary>
        /// 写入发票（没有发票号时取序列 INVOICE_CODE 的 10 位号），返回发票ID
        /// </summary>
        decimal InsertOutChargeMain(OutChargeMain outChargeMain);

        /// <summary>
        /// 记发票的一笔支付（支付方式见 OUT_CHARGE_PAY，payTypePal 为其附加编码）
        /// </summary>
        bool InsertOutChargePay(decimal invoiceId, int payTypeId, decimal amount, int payTypePal = -1);

        /// <summary>
        /// 发票明细（ID 逗号分隔）所在的发票：INVOICE_DETAIL_ID、INVOICE_ID、ORDER_ID、CHARGE_ID
        /// </summary>
        DataSet SelectInvoiceDeaInfoByIdList(string invoiceDetailIds);

        /// <summary>
        /// 患者在院区的某收费类型、组合项目的正常发票明细：OUT_PAT_ID、COL1、INVOICE_DETAIL_ID
        /// </summary>
        DataSet GetInvoiceInfo(decimal outPatId, decimal id1, string col1, string hospitalId);

        /// <summary>
        /// 发票（ID 逗号分隔）的明细：INVOICE_DETAIL_ID、IS_REFUND_INVOICE（所在发票已退为 1）、
        /// NEW_INVOICE_DETAIL_ID（退费后重开的余额发票中对应的明细，没有为 0）
        /// </summary>
        DataSet SelectNewInvoiceDetailInfoByInvoiceId(string invoiceIds);

        /// <summary>
        /// 同上，重开的明细按发票整合日志（INVOICE_ID_LOG）在整合后的发票（ID 逗号分隔）中找
        /// </summary>
        DataSet SelectNewInvoiceDetailInfoByInvoiceIdMerge(string invoiceIds, string mergedInvoiceIds);

        /// <summary>
        /// 由发票（ID 逗号分隔）的明细退出的负明细：INVOICE_DETAIL_ID
        /// </summary>
        DataSet SelectRefundInvoiceDetailInfoByInvoiceId(string invoiceIds);

        /// <summary>
        /// 按发票ID取发票，没有时为 null
        /// </summary>
        OutChargeMain SelectChargeMainById(decimal invoiceId);

        /// <summary>
        /// 患者日期范围内正常发票的明细（收费项目、数量、金额）
        /// </summary>
        DataSet SelectClinicRecord(decimal outPatId, string beginDate, string endDate);

        /// <summary>
        /// 发票的全部信息：表0 发票及其医保结算，表1 按执行科室、发票项目合计（EXE_DEPT_NAME、INVOICE_NAME、GET_AMOUNT、PREFERENTIAL_AMOUNT）
        /// </summary>
        DataSet SelectInvoiceALLMessage(string invoiceId);

        /// <summary>
        /// 患者在日期范围内（含首尾两天）的发票明细（CHARGE_NAME、SPEC、UNIT、QUANTITY、GET_AMOUNT …）
        /// </summary>
        DataSet SelectInvoiceDetailInfoByConditions(decimal outPatId, System.DateTime beginTime, System.DateTime endTime);

        /// <summary>
        /// 发票（ID 逗号分隔）及其支付合计；第二张表为其明细（CHARGE_CODE、CHARGE_NAME、SPEC、UNIT、PRICE、QUANTITY、AMOUNT，执行科室 DEPT_NAME）
        /// </summary>
        DataSet SelectInvoiceInfo(string invoiceIds);

        /// <summary>
        /// 患者开票日期在范围内（含首尾两天）的发票明细，退费的为负数：CHARGE_CODE、CHARGE_NAME、UNIT、QUANTITY、GET_AMOUNT、EXE_DEPT_NAME、BILL_DEPT_NAME
        /// </summary>
        DataSet SelectInvoiceDetailByDate(decimal outPatId, string beginDate, string endDate);

        /// <summary>
        /// 门诊发票：患者（ID 大于 0 时）、发票号、卡号、操作员、院区为空的不作条件，开票时间在范围内
        /// </summary>
        DataSet SelectInvoiceMainByConditions(decimal outPatId, string invoiceCode, string outPatCode, string operatorId, System.DateTime beginTime, System.DateTime endTime, string hospitalId);

        /// <summary>
        /// 发票的明细（收费项目、数量、金额）
        /// </summary>
        DataSet SelectInvoiceDetails(decimal invoiceId);

        /// <summary>
        /// 删去发票及其支付（已删时也算成功）
        /// </summary>
        bool DeleteOutChargeMain(decimal invoiceId);

        /// <summary>
        /// 发票的支付：PayType、InAmount（金额）、PayTypePal
        /// </summary>
        System.Collections.Generic.IList<OutPayment> SelectOutChargePays(decimal invoiceId);

        /// <summary>
        /// 发票的明细 INVOICE_DETAIL_ID、QUANTITY：payInOutType 为 "1"（收款）时取正数量的明细，否则负数量的；
        /// balanceType 为 "0"（未退）时只取正常发票的，否则已退发票的
        /// </summary>
        DataSet SelectOutChargeInvoiceDetailsRegister(System.Collections.Generic.IList<decimal> invoiceIds, string payInOutType, string balanceType);

        /// <summary>
        /// 改发票状态（0 正常 1 已退）
        /// </summary>
        bool UpdateInvoiceStatus(decimal invoiceId, int invoiceStatus);

        /// <summary>
        /// 由发票（ID 逗号分隔）退费重开的正常发票的明细：INVOICE_DETAIL_ID、INVOICE_ID、ORDER_ID、CHARGE_ID
        /// </summary>
        DataSet SelectInvoiceDeaInfoByInvoiceId(string invoiceIds);

        /// <summary>
        /// 作废发票号（FLAG_INVALID），记作废人与时间；发票不存在或已作废时为 false
        /// </summary>
        bool UpdateInvoiceInvalid(decimal invoiceId, string operatorId, System.DateTime invalidTime);

        /// <summary>
        /// 正常发票按发票项目合计：OUT_PAT_ID、INVOICE_ID、INVOICE_CODE、AMOUNT、GET_AMOUNT、MED_INSURANCE_AMOUNT、PREFERENTIAL_AMOUNT、
        /// CREATE_TIME、CARD_PAY_TYPE（有卡支付为 1）、CHARGE_CLASS_ID、INVOICE_ITEM_ID、INVOICE_NAME、SUM_AMOUNT、SUM_GET_AMOUNT、
        /// SUM_MED_INSURANCE_AMOUNT、SUM_PREFERENTIAL_AMOUNT。患者 -1、发票号空、院区空、卡支付 -1 不作条件，isByTime 时开票时间在范围内
        /// </summary>
        DataSet SelectInvoiceItemSums(decimal outPatId, string invoiceCode, bool isByTime, System.DateTime beginTime, System.DateTime endTime,
            string hospitalId, int isCardPayType);

        /// <summary>
        /// 患者门诊医嘱明细（ID 逗号分隔）在正常发票中的明细：ORDER_ID、INVOICE_DETAIL_ID
        /// </summary>
        DataSet SelectValidDetailsByOrderIds(decimal outPatId, string orderIds);

        /// <summary>
        /// 患者发票明细（ID 逗号分隔）中正常发票里的：INVOICE_DETAIL_ID、INVOICE_TYPE、FLAG_EXEC
        /// </summary>
        DataSet SelectPatInvoiceDetails(decimal outPatId, string invoiceDetailIds);
    }
}

/*
 * Data access contract for outpatient dispensing. Charged invoices produce pending requests for
 * each pharmacy. A dispense writes an OUT_PHARMACY row for an invoice plus its detail lines.
 * Pending requests can be deleted whole or reduced by a quantity. Dispense rows are used for
 * invoice lookups and for printing, and printing removes a row from the unprinted list.
 */
using System.Collections.Generic;
using System.Data;
using ZYHISModel;

namespace ZYHISDAL.Drug
{
    /// <summary>
    /// 门诊发药：发药请求（PHARMACY_OUT_REQ）与发药单（OUT_PHARMACY、OUT_PHARMACY_DETAIL）
    /// </summary>
    public interface IPharmacyOutReqDAL
    {
        /// <summary>
        /// 药房的待发请求；outPatId、invoiceId、prescriptionType 为空时不作条件
        /// </summary>
        IList<PharmacyOutReq> SelectPharmacyOutReq(string pharmacyId, string outPatId, string invoiceId, string prescriptionType);

        /// <summary>
        /// Removes one request by its REQ_ID; the result is false when no row had that ID.
        /// </summary>
        bool DeletePharmacyOutReq(decimal reqId);

        /// <summary>
        /// 写一张发票的发药单，返回发药单ID
        /// </summary>
        decimal InsertOutPharmacy(PharmacyOutReq req, string senderId, int workStationId, System.DateTime sendTime, string hospitalId);

        /// <summary>
        /// Adds one dispensed line under the ID returned by InsertOutPharmacy, naming the stock row
        /// it came from and its price.
        /// </summary>
        bool InsertOutPharmacyDetail(decimal outPharmacyId, decimal drugChargeId, decimal stockId, decimal quantity, decimal price);

        /// <summary>
        /// 发票（逗号相隔）的发药单：INVOICE_ID、PRESCRIPTION_TYPE
        /// </summary>
        DataSet SelectOutPharmacyByInvoice(string invoiceIds);

        /// <summary>
        /// 药房某工作站发出、处方未打印的发药单
        /// </summary>
        DataSet SelectUnprintedOutPharmacy(string pharmacyId, int workStationId);

        /// <summary>
        /// Marks the dispense as printed, so SelectUnprintedOutPharmacy no longer returns it.
        /// </summary>
        bool UpdateOutPharmacyPrinted(decimal outPharmacyId);

        /// <summary>
        /// 药房一张发票的待发请求；prescriptionType 为空时不作条件
        /// </summary>
        IList<PharmacyOutReq> SelectPharmacyOutReqByInvoiceId(decimal invoiceId, string pharmacyId, string prescriptionType);

        /// <summary>
        /// 发票中的药品明细（计价类型 100 以内）写为执行科室（药房）的发药请求；发票已有请求或发药单时不写。返回写入的条数
        /// </summary>
        int InsertPharmacyOutReqForInvoice(decimal invoiceId, System.DateTime reqTime);

        /// <summary>
        /// 发票的待发请求所在的药房
        /// </summary>
        IList<string> SelectPharmacyIdsByInvoice(decimal invoiceId);
        /// 发票中某药品的待发请求减去 quantity（减到 0 的删去）；待发数量不够时不改，返回 false
        /// </summary>
        bool ReducePharmacyOutReq(decimal invoiceId, decimal drugChargeId, decimal quantity);
    }
}

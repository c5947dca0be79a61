/*
 * After payment, collects the health-exam charge lines from the paid invoices, marks those
 * invoices executed, and reports the lines grouped by exam combination to the exam system.
 */
using System.Collections.Generic;
using ZYHISBLLComm;
using ZYHISDAL.Out;
using ZYHISModel;

namespace ZYHISBLLMZSK
{
    /// <summary>
    /// 订单（收款）页面的业务
    /// </summary>
    public class BTrade : AbstractBLL
    {
        /// <summary>
        /// 体检项目的收费类型（ID1）
        /// </summary>
        private const decimal HealthExamId1 = 11;

        /// <summary>
        /// Session data comes from the page's HisDataObj.
        /// </summary>
        public BTrade(AbstractSubPage page)
            : base(page.HisDataObj)
        {
        }

        /// <summary>
        /// 收款后回写体检系统：各发票中的体检明细（ID1 为 11）置为已执行，按体检组合项目（COL1）把明细ID（逗号分隔）报给体检系统，
        /// 院区与操作员取发票的；体检系统不认时抛出其原因
        /// </summary>
        public void OperateForPhyicalAfterCash(decimal[] invoiceIds, string patId)
        {
            IOutChargeCureDAL cureDAL = GetDALInstance<IOutChargeCureDAL>();
            IDictionary<string, string> combs = new Dictionary<string, string>();
            OutChargeMain invoice = null;
            foreach (decimal invoiceId in invoiceIds)
            {
                bool hasExam = false;
                foreach (OutChargeCure cure in cureDAL.SelectOutChargeCuresByInvoiceId(invoiceId))
                {
                    if (cure.Id1 == HealthExamId1)
                    {
                        // Details are grouped by Col1 and joined with commas, for example 101 then
                        // 102 under the same combination give "101,102".
                        combs[cure.Col1] = combs.ContainsKey(cure.Col1) ? combs[cure.Col1] + "," + cure.InvoiceDetailId : cure.InvoiceDetailId.ToString();
                        hasExam = true;
                    }
                }
                if (hasExam)
                {
                    // Only invoices that contain an exam detail are marked executed.
                    cureDAL.UpdateFlagExecByInvoiceId(invoiceId);
                    // The hospital and operator come from the first invoice that has exam details.
                    invoice = invoice ?? GetDALInstance<IOutChargeMainDAL>().SelectChargeMainById(invoiceId);
                }
            }
            if (combs.Count > 0)
            {
                // The exam system is called only when at least one exam detail was found; a
                // non-numeric patId throws from decimal.Parse.
                new WebServiceForPhysical(hisDataObj).ModiChargeStatusToPhysical(decimal.Parse(patId), invoice.HospitalId, invoice.OperatorId, combs);
            }
        }
    }
}

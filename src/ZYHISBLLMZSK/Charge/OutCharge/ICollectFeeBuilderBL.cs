using System.Collections.Generic;
using ZYHISModel;

namespace ZYHISBLLMZSK.Charge.OutCharge
{
    /// <summary>
    /// 门诊收款：把临时收费开成发票
    /// </summary>
    public interface ICollectFeeBuilderBL
    {
        HISDataObj HisDataObj { get; set; }

        /// <summary>
        /// 收款：支付合计（收款减找零）须等于应收；成功时给出发票ID、发票BL与单据号
        /// </summary>
        bool CreateCollectFee(out decimal[] invoiceIds, OutCollectFeeModelBL collectFeeModel, IList<OutPayment> payments, WorkStation workStation,
            string operatorId, string memo, out IList<IOutInvoiceBL> outInvoiceBLs, out string billNo);
    }
}

/*
 * Outpatient cashier contract: settles a patient's pending charges into invoices backed by a list
 * of payments, and tops up the card account either as ordinary prepay or as emergency prepay. An
 * emergency top-up also raises the account's virtual balance. Both top-ups write through the
 * transfer the caller passes in.
 */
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
        /// 收款：支付合计（收款减找零）须等于应收；成功时给出发票ID与单据号，发票BL列表为空
        /// </summary>
        bool CreateCollectFee(out decimal[] invoiceIds, OutCollectFeeModelBL collectFeeModel, IList<OutPayment> payments, WorkStation workStation,
            string operatorId, string memo, out IList<IOutInvoiceBL> outInvoiceBLs, out string billNo);

        /// <summary>
        /// 就诊卡充值（预交金类型 1）：在 transfer 上写预交金及其支付（payType），账户加上金额并记账；金额须大于 0。返回预交金ID
        /// </summary>
        decimal SavePatPrePayInfo(decimal patId, decimal amount, int payType, OutPAT outPat, ZYUtilTools.ITransfer transfer);

        /// <summary>
        /// 应急充值：同充值（预交金类型 5），并记入账户的虚拟（应急）余额。返回预交金ID
        /// </summary>
        decimal EmergencyRechargeInfo(decimal patId, decimal amount, int payType, OutPAT outPat, ZYUtilTools.ITransfer transfer);
    }
}

/*
 * Declares the outpatient dispensing steps that a concrete class supplies: check the pending
 * requests, group them into dispensing bills keyed by invoice, record print status, then save the
 * bills, reduce stock and delete the requests. The bill dictionary returned by
 * CreateOutPharmacyBill is the input to the last two steps, so a caller runs them in that order.
 */
using System.Collections.Generic;
using ZYHISBLLComm;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLDRUG
{
    /// <summary>
    /// 门诊发药业务
    /// </summary>
    public abstract class AbstractSendDrugForOutPatBL : AbstractBLL
    {
        protected AbstractSendDrugForOutPatBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 核对待发请求：药品价格存在、药房库存够发，否则抛出
        /// </summary>
        public abstract void ProcessReq(IList<PharmacyOutReq> reqs);

        /// <summary>
        /// 按发票分成发药单
        /// </summary>
        public abstract IDictionary<decimal, ParamSavePharmacyOut> CreateOutPharmacyBill(IList<PharmacyOutReq> reqs, ParamSendDrugOut param);

        /// <summary>
        /// 记发药单的处方打印状态（"1" 已打印）
        /// </summary>
        public abstract void ProcessInvoice(IDictionary<decimal, ParamSavePharmacyOut> bills, string isPrint);

        /// <summary>
        /// 写发药单与明细，按批次减药房库存，删去请求
        /// </summary>
        public abstract bool SaveOutPharmacyBill(IDictionary<decimal, ParamSavePharmacyOut> bills);
    }
}

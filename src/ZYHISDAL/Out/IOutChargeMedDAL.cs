using System.Collections.Generic;
using ZYHISModel;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊发票药品明细（表 OUT_CHARGE_MED）
    /// </summary>
    public interface IOutChargeMedDAL
    {
        IList<OutChargeMed> SelectOutChargeMedsByInvoiceId(decimal invoiceId);

        bool InsertNewOutChargeMed(OutChargeMed model);

        /// <summary>
        /// 药品明细，没有时为 null
        /// </summary>
        OutChargeMed SelectOutChargeMedById(decimal invoiceDetailId);

        /// <summary>
        /// 为发票明细（isMed 为药品明细，否则诊疗明细）对应的门诊医嘱写一条执行跟踪；有医嘱时为 true
        /// </summary>
        bool InsertOrderTrack(bool isMed, decimal invoiceDetailId);
    }
}

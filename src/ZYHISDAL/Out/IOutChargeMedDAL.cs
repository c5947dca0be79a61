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
    }
}

/*
 * Saves inpatient dispense bills. For each bill the main row is inserted first, so its new
 * DispenseId can be stamped on every detail before that detail is inserted.
 */
using System.Collections.Generic;
using ZYHISDAL.Order;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 住院发药单业务
    /// </summary>
    public class DispenseBL : AbstractDispenseBL
    {
        public DispenseBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        public override bool SaveDispenseBill(IList<ParamDispenseBill> dispenseBills)
        {
            IDispenseDAL dal = GetDALInstance<IDispenseDAL>();
            foreach (ParamDispenseBill bill in dispenseBills)
            {
                bill.main.DispenseId = dal.InsertDispenseMain(bill.main);
                foreach (DispenseDetail detail in bill.detailList)
                {
                    detail.DispenseId = bill.main.DispenseId;
                    // Every generated key is written back into the models, so the caller's objects
                    // hold the saved IDs.
                    detail.DispenseDetailId = dal.InsertDispenseDetail(detail);
                }
            }
            // Returns true once all the loops finish. The insert results are used only as IDs.
            return true;
        }
    }
}

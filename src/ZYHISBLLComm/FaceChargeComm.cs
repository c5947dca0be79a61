using System.Collections.Generic;
using System.Data;
using ZYHISDAL.Charge;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 住院费用公共业务
    /// </summary>
    public class FaceChargeComm : AbstractBLL
    {
        public FaceChargeComm(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 写入费用记录（金额 = 单价 × 数量，执行人、科室、时间取上下文）并计入患者费用合计
        /// </summary>
        public bool AddInBillRecord(IList<InBillRecord> inBillRecords)
        {
            IChargeDAL dal = GetDALInstance<IChargeDAL>();
            foreach (InBillRecord record in inBillRecords)
            {
                record.Amount = record.Price * record.Quantity;
                record.ExecNurseId = hisDataObj.UserSysId;
                record.ExecDeptId = hisDataObj.DeptId;
                record.CreateTime = hisDataObj.DateTimeNow;
                record.InBillId = dal.InsertInBillRecord(record);
                if (record.InBillId <= 0 || !dal.UpdatePatInHosCosts(record.PatInHosId, record.Amount))
                {
                    return false;
                }
            }
            return true;
        }

        public DataSet GetInBillRecordByOrderIds(IList<decimal> patInHosIds, IList<decimal> inOrderIds)
        {
            return GetDALInstance<IChargeDAL>().SelectInBillRecordByOrderIds(patInHosIds, inOrderIds);
        }
    }
}

using System;
using System.Collections.Generic;
using ZYHISDAL.Out;
using ZYHISModel;

namespace ZYHISBLLComm.ChargeFee
{
    public class ChargeBL : AbstractBLL, IChargeBL
    {
        public ChargeBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public IList<OutOrderChargeTmp> GetOutOrderChargeTmpListByAutoIdList(string autoIds)
        {
            IOutOrderChargeTmpDAL dal = GetDALInstance<IOutOrderChargeTmpDAL>();
            List<OutOrderChargeTmp> list = new List<OutOrderChargeTmp>();
            foreach (string autoId in autoIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                OutOrderChargeTmp chargeTmp = dal.SelectOutOrderChargeTmpById(Convert.ToDecimal(autoId));
                if (chargeTmp != null && !chargeTmp.IsInvalid)
                {
                    list.Add(chargeTmp);
                }
            }
            return list;
        }
    }
}

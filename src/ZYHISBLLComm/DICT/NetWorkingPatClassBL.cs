/*
 * Reads networked patient classes and the self-pay ratio for items that are not covered by
 * networking.
 */
using ZYHISDAL.DICT;
using ZYHISModel;
using ZYHISModel.DICT;

namespace ZYHISBLLComm.DICT
{
    /// <summary>
    /// 联网病人类别
    /// </summary>
    public class NetWorkingPatClassBL : AbstractBLL
    {
        public NetWorkingPatClassBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 联网病人类别，没有时为 null
        /// </summary>
        public NetWorkingPatClass GetNetWorkingPatClass(int netWorkingPatClassId)
        {
            // The DAL's result, or null, is returned as it is.
            return GetDALInstance<INetWorkingPatClassDAL>().SelectNetWorkingPatClass(netWorkingPatClassId);
        }
    

        /// <summary>
        /// 诊疗项目（itemType 2，itemCode 为医嘱ID）或药品（itemType 1，itemCode 为药品编码）的费别非联网自负比例，未设置时为 100
        /// </summary>
        public decimal GetChargeClassNotNetWorkSelfBurdenRatioCure(int chargeClassId, int patType, decimal inPatId, int itemType, string itemCode)
        {
            // inPatId is not passed on. A configured ratio such as 20 comes back as 20, and no
            // setting gives 100.
            return GetDALInstance<INetWorkingPatClassDAL>().SelectSelfBurdenRatio(chargeClassId, patType, itemType, itemCode) ?? 100;
        }

        /// <summary>
        /// 计价项目（itemCode 为计价编码）的费别非联网自负比例，未设置时为 100
        /// </summary>
        public decimal GetChargeClassNotNetWorkSelfBurdenRatio(int chargeClassId, int patType, decimal inPatId, int itemType, string itemCode)
        {
            // Makes the same DAL call as the method above; the two differ only in what the caller
            // puts in itemCode.
            return GetDALInstance<INetWorkingPatClassDAL>().SelectSelfBurdenRatio(chargeClassId, patType, itemType, itemCode) ?? 100;
        }
    }
}

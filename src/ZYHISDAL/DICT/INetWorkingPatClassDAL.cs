using ZYHISModel.DICT;

namespace ZYHISDAL.DICT
{
    /// <summary>
    /// 联网病人类别
    /// </summary>
    public interface INetWorkingPatClassDAL
    {
        /// <summary>
        /// 联网病人类别，没有时为 null
        /// </summary>
        NetWorkingPatClass SelectNetWorkingPatClass(int netWorkingPatClassId);
    

        /// <summary>
        /// 费别非联网自负比例（表 CHARGE_CLASS_SELF_BURDEN），没有设置时为 null
        /// </summary>
        decimal? SelectSelfBurdenRatio(int chargeClassId, int patType, int itemType, string itemCode);
    }
}

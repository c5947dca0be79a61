using System.Data;

namespace ZYHISDAL.DICT
{
    /// <summary>
    /// 滴速单位（表 SPEED_UNIT）
    /// </summary>
    public interface ISpeedUnitDAL
    {
        DataSet SelectSpeedUnits();
    }
}

using System.Data;
using ZYHISModel.DrugShare;

namespace ZYHISDAL.DrugShare
{
    /// <summary>
    /// 中心字典与本地字典的对照（表 CENTER_VS_LOCAL_DICT）；vsType 2 为医疗社区，对照状态 1 未对照 2 已对照
    /// </summary>
    public interface ICenterVsLocalDrugDictDAL
    {
        /// <summary>
        /// 产地对照：CENTER_PRODUC_AREA_ID、CENTER_PRODUC_AREA_NAME、PRODUC_AREA_ID、PRODUC_AREA_NAME；centerId、vsState 为空时不限
        /// </summary>
        DataSet SelectCenterVsLocalProducAreas(string centerId, string vsType, string vsState);

        /// <summary>
        /// 已对照的产地，没有时为 null（下同）
        /// </summary>
        CenterVsLocalProducAreas SelectCenterVsLocalProducAreas(int centerId, int vsType);

        CenterVsLocalDrugClasses SelectCenterVsLocalDrugClasses(string centerId, int vsType);

        CenterVsLocalFirms SelectCenterVsLocalFirms(decimal centerId, int vsType);

        CenterVsLocalMeasureUnits SelectCenterVsLocalMeasureUnits(int centerId, int vsType);

        /// <summary>
        /// 本地字典表 table（列 table_ID、table_NAME）中名称为 name 的项：ID、NAME
        /// </summary>
        DataSet SelectLocalDictByName(string table, string name);

        /// <summary>
        /// 写入（或改写）一条对照，localId 为空时记为未对照
        /// </summary>
        bool SaveCenterVsLocalDict(string dictType, string centerId, string centerName, string localId, string localName, int vsType);
    }
}

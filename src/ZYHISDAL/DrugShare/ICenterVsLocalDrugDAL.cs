/*
 * Contract for matching center drug catalog entries with local drugs, editing the local drug
 * dictionaries while matching, and linking networking items to HIS items.
 */
using System.Collections.Generic;
using System.Data;
using ZYHISModel.DrugShare;
using ZYHISModel.MCU;

namespace ZYHISDAL.DrugShare
{
    /// <summary>
    /// 中心药品与本地药品的对照（表 CENTER_VS_LOCAL_DRUG）、本地药品字典的对照查改、中心联网目录与 HIS 项目的对照（表 NETWORKING_ITEM_VS_HIS）
    /// </summary>
    public interface ICenterVsLocalDrugDAL
    {
        /// <summary>
        /// 中心药品规格对照的本地药品规格（正常为一条）
        /// </summary>
        List<CenterVsLocalDrugs> QueryLocalDrugInfosByDrugSpecId(decimal centerDrugSpecId);

        /// <summary>
        /// 中心药品规格的对照，没有时为 null
        /// </summary>
        CenterVsLocalDrugs QueryCenterDrugInfoByCenterDrugSpecId(decimal centerDrugSpecId);

        /// <summary>
        /// 中心药品的各规格对照
        /// </summary>
        List<CenterVsLocalDrugs> QueryLocalDrugInfosByCenterDrugId(decimal centerDrugId);

        /// <summary>
        /// In CenterVsLocalDrugDAL, saving first removes any mapping for the same center spec.
        /// </summary>
        bool SaveCenterVsLocalDrug(CenterVsLocalDrugs drug);

        /// <summary>
        /// 编码或名称相同的本地有效药品
        /// </summary>
        DataSet SelectLocalDrug(string drugCode, string drugName);

        /// <summary>
        /// 本地药品中规格相同的有效规格
        /// </summary>
        DataSet SelectLocalDrugSpec(decimal localDrugId, string drugSpec);

        /// <summary>
        /// In CenterVsLocalDrugDAL, a null name or input code keeps the stored value, while the
        /// invalid flag is always set.
        /// </summary>
        bool UpdateLocalDrug(decimal localDrugId, string drugName, string inputCode, bool isInvalid);

        bool UpdateLocalDrugSpec(decimal localDrugSpecId, string drugSpec, decimal retailPrice, bool isInvalid);

        /// <summary>
        /// Save upserts, and Delete removes by item code and hospital; in both, a null hospital is
        /// treated as empty.
        /// </summary>
        bool SaveNetWorkingItemVsHis(McuNetworingItemVsHis item);

        bool DeleteNetWorkingItemVsHis(McuNetworingItemVsHis item);
    }
}

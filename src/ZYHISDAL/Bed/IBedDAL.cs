using System.Data;
using ZYHISModel;
using ZYHISModel.Bed;
using ZYHISModel.Event;

namespace ZYHISDAL.Bed
{
    /// <summary>
    /// 床位
    /// </summary>
    public interface IBedDAL
    {
        /// <summary>
        /// 病区中床号为 bedNo 的未作废床位
        /// </summary>
        DataSet SelectBedInfosByBedNumInvlid(string bedNo, string wardId);

        /// <summary>
        /// 按ID取床位，没有时为 null
        /// </summary>
        ZYHISModel.Bed.Bed SelectBedById(decimal bedId);

        bool InsertBedInfo(ZYHISModel.Bed.Bed bed);

        /// <summary>
        /// 写入床位特殊配置
        /// </summary>
        bool InsertBedSpecialInfo(decimal bedId, string specialInfo);

        bool InsretBedMaintenanceLog(BedMaintenanceLog log);

        /// <summary>
        /// 设置床位作废标志（0 启用）
        /// </summary>
        bool InvalidBedInfo(decimal bedId, int flagInvalid);

        /// <summary>
        /// 入院记录的床位与在床状态
        /// </summary>
        bool UpdateInPatBedNo(decimal patInHosId, decimal bedId, int patInBedStatus);

        bool InsertBedUseRecord(BedUseRecord record);

        /// <summary>
        /// 床位状态与占用的入院ID
        /// </summary>
        bool UpdateBedStatus(decimal bedId, int bedStatus, decimal bedPatInId);

        /// <summary>
        /// 医养床位对应的 HIS 床位，没有时为 null
        /// </summary>
        HisBedVsYyBed SelectHisVsYyBed(string yyBedId);

        bool InsertHisVsYyBed(HisBedVsYyBed hisBedVsYyBed);

        /// <summary>
        /// 床位指派的住院医师（IN_HOS_DOC_ID），没有该床位时无行
        /// </summary>
        DataTable SelectInHosDocByBedId(decimal bedId);

        /// <summary>
        /// 床位（带床位级别名称）；wardId 为空时不限病区，bedIds 为床位ID串
        /// </summary>
        DataSet SelectBedsByIds(string wardId, string bedIds);

        /// <summary>
        /// 床位的费用设置（带床号、计价项目编码与名称）
        /// </summary>
        DataSet SelectBedChargeConfig(decimal bedId);

        bool InsertBedChargeConfig(BedChargeConfig config);

        /// <summary>
        /// 改费用设置的在床、包床、启用收费标志
        /// </summary>
        bool UpdateBedChargeConfigFlags(BedChargeConfig config);

        bool DeleteBedChargeConfig(decimal autoId, decimal bedId);
    }
}

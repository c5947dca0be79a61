namespace ZYHISModel.DrugShare
{
    /// <summary>
    /// 中心厂商与本地厂商的对照（表 CENTER_VS_LOCAL_DICT 中 DICT_TYPE 为 Firms 的行）
    /// </summary>
    public class CenterVsLocalFirms
    {
        public decimal LocalFirmId { get; set; }
    }
}

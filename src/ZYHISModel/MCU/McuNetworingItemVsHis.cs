namespace ZYHISModel.MCU
{
    /// <summary>
    /// 中心联网目录项目与院区 HIS 项目的对照（表 NETWORKING_ITEM_VS_HIS；ItemType 1 药品 2 诊疗）
    /// </summary>
    public class McuNetworingItemVsHis
    {
        public string NetworkingItemCode { get; set; }

        public string NetworkingItemName { get; set; }

        public int ItemType { get; set; }

        public decimal HisItemId { get; set; }

        public string HospitalId { get; set; }
    }
}

namespace ZYHISModel.DrugShare
{
    /// <summary>
    /// 中心产地与本地产地的对照（表 CENTER_VS_LOCAL_DICT 中 DICT_TYPE 为 ProducAreas 的行）
    /// </summary>
    public class CenterVsLocalProducAreas
    {
        public decimal LocalProducAreaId { get; set; }
    }
}

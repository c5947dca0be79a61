namespace ZYHISModel.DrugShare
{
    /// <summary>
    /// 中心药品单位与本地药品单位的对照（表 CENTER_VS_LOCAL_DICT 中 DICT_TYPE 为 MeasureUnit 的行）
    /// </summary>
    public class CenterVsLocalMeasureUnits
    {
        public int LocalMeasureUnitId { get; set; }
    }
}

namespace ZYHISModel.DrugShare
{
    /// <summary>
    /// 中心药品类型与本地药品类型的对照（表 CENTER_VS_LOCAL_DICT 中 DICT_TYPE 为 DrugClasses 的行）
    /// </summary>
    public class CenterVsLocalDrugClasses
    {
        public string LocalDrugClassName { get; set; }
    }
}

/*
 * Plain query input with no checks; either value may be null when unset.
 */
namespace ZYHISModel.MCU
{
    /// <summary>
    /// 药品其他信息查询：名称、编码或输入码，科室（空为全部）
    /// </summary>
    public class DrugSelInfoParam
    {
        public string InputCode { get; set; }

        public string DeptId { get; set; }
    }
}

/*
 * Plain query input holding one department filter, with no checks.
 */
namespace ZYHISModel.MCU
{
    /// <summary>
    /// 库存不足预警查询：科室（空为全部）
    /// </summary>
    public class DrugStockWaringParam
    {
        public string DeptId { get; set; }
    }
}

/*
 * Plain query input holding one department ID, with no checks.
 */
namespace ZYHISModel.MCU
{
    /// <summary>
    /// 采购计划：药库科室
    /// </summary>
    public class PurchasePlanParam
    {
        public string DeptId { get; set; }
    }
}

/*
 * Plain query input with no checks; Days reads as 0 when unset.
 */
namespace ZYHISModel.MCU
{
    /// <summary>
    /// 近效期药品查询：科室（空为全部），有效期在多少天内
    /// </summary>
    public class DrugExpireDateParam
    {
        public string DeptId { get; set; }

        public int Days { get; set; }
    }
}

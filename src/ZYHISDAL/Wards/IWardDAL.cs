using System.Data;
using ZYHISModel;

namespace ZYHISDAL.Wards
{
    /// <summary>
    /// 病区
    /// </summary>
    public interface IWardDAL
    {
        /// <summary>
        /// 按病区ID取病区，没有时为 null
        /// </summary>
        Ward SelectWardById(string wardId);

        /// <summary>
        /// 科室所属的病区及其收治限制；wardId 不为空时只取该病区
        /// </summary>
        DataSet SelectWardSpecialByDept(string deptId, string wardId);

        /// <summary>
        /// 病区收治限制，没有时为 null
        /// </summary>
        WardSpecial SelectWardSpecial(string wardId);
    

        /// <summary>
        /// 科室所属的病区，没有时为 null
        /// </summary>
        Ward SelectWardByUnitDeptId(string deptId);
    }
}

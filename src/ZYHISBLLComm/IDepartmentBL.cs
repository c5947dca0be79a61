using ZYHISModel;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 科室业务
    /// </summary>
    public interface IDepartmentBL
    {
        /// <summary>
        /// Department by deptId; callers must handle whatever the implementation returns when no
        /// row matches.
        /// </summary>
        Department GetDepartmentById(string deptId);

        /// <summary>
        /// 挂号科室：ID、科室（名称）；inputCode 为输入码开头（空串为全部），flagInvalid 为作废标志（"0" 有效）
        /// </summary>
        System.Data.DataSet GetRegisterDepartmentByInputCode(string inputCode, string flagInvalid);
    }
}

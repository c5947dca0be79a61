using System.Data;
using ZYHISModel.Order;

namespace ZYHISDAL.Order
{
    /// <summary>
    /// 医生选择医嘱项目
    /// </summary>
    public interface IOrderChargeSelectDAL
    {
        /// <summary>
        /// 门诊医生站选项目：医嘱字典的项目与所选药房有库存的药品
        /// </summary>
        DataSet SelectOrdersInfoForMzysz(ParamDocOrderSelect param, string hospitalId);

        /// <summary>
        /// 按输入码查药品规格：quotedDeptIds（带单引号的逗号列表）不为空时只取这些药房有库存的；最多 topNum 条
        /// </summary>
        DataSet SelectDrugSpecByInputCode(string inputCode, string quotedDeptIds, int topNum);

        /// <summary>
        /// 按输入码查诊疗收费项目（医嘱字典）：quotedDeptIds 不为空时只取这些科室执行的；最多 topNum 条
        /// </summary>
        DataSet SelectChargeOrderByInputCode(string inputCode, string quotedDeptIds, int topNum);
    }
}

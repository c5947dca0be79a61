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
    }
}

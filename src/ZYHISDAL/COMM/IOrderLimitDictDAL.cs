using System.Data;
using ZYHISModel.COMM;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 医嘱开单限制字典
    /// </summary>
    public interface IOrderLimitDictDAL
    {
        bool InsertOrderLimitDict(OrderLimitDict model);

        /// <summary>
        /// 按模型查询：药品/医嘱ID为 -1、限制项为 -1 或空时不作条件
        /// </summary>
        DataSet SelectOrderLimitByModel(OrderLimitDict model, int isInvalid);

        /// <summary>
        /// 把逗号隔开的 AUTO_ID 置为失效
        /// </summary>
        bool UpdateOrderLimitInvalid(string autoIds);
    }
}

/*
 * Declares charge price maintenance: the next order number, an insert with its SELECT_CHARGE copy,
 * fetch and update by id, syncing the selection table, and a filtered search.
 */
using System.Data;
using ZYHISModel;

namespace ZYHISDAL.Charge
{
    /// <summary>
    /// 计价项目维护（表 CHARGE_PRICE、SELECT_CHARGE）
    /// </summary>
    public interface IChargeManagementDAL
    {
        /// <summary>
        /// 下一个排序号（最大排序号 + 1）
        /// </summary>
        int SelectMaxOrderNo();

        /// <summary>
        /// Writes the generated CHARGE_ID back onto chargePrice and returns whether it is above
        /// zero.
        /// </summary>
        bool InsertNewChargePrice(ChargePrice chargePrice);

        ChargePrice SelectChargePriceById(decimal chargeId);

        bool UpdateChargePrice(ChargePrice chargePrice);

        /// <summary>
        /// 同步计价项目选择表中此项目的名称、编码、价格、规格、单位
        /// </summary>
        bool UpdateSelectChargeTable(ChargePrice chargePrice);

        /// <summary>
        /// 按输入码（或名称、编码）与计价类型范围查询有效计价项目；topCount 大于 0 时只取前几条，hospitalId 不为空时限本院区
        /// </summary>
        DataSet SelectChargePriceForWebService(string inputCode, int beginChargeType, int endChargeType, int topCount, string hospitalId);
    }
}

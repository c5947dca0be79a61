/*
 * Works out the discount on one charge item from a percentage ratio, looked up by visit type, the
 * patient's charge class and the item.
 */
using System;
using ZYHISDAL.COMM;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 优惠计算
    /// </summary>
    public class FacePrefer : AbstractBLL
    {
        public FacePrefer(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 单个收费项目按病人费别的优惠：金额 = 单价 × 数量，优惠 = 金额 × 优惠比例（记为第一类优惠），应收 = 金额 - 优惠
        /// </summary>
        /// <param name="item">收费项目</param>
        /// <param name="preferType">1 门诊 2 住院</param>
        public PreferentialReturnValue GetSinglePreferentialPrice(PreferentialSingleItemModel item, int preferType)
        {
            decimal ratio = GetDALInstance<IPreferentialRuleDAL>().SelectPreferRatio(preferType, item.PatTypeId, item.ItemId);
            PreferentialReturnValue value = new PreferentialReturnValue();
            value.Amount = Math.Round(item.Price * item.Quantity, 2);
            // Math.Round uses banker's rounding at 2 places. Price 12.345 × 2 gives 24.69; a ratio
            // of 10 gives 2.469, which rounds to 2.47, so GetAmount is 22.22. A midpoint such as
            // 0.125 rounds to 0.12.
            value.TotalPreferAmount = Math.Round(value.Amount * ratio / 100, 2);
            value.GetAmount = value.Amount - value.TotalPreferAmount;
            value.PreferAmount1 = value.TotalPreferAmount;
            return value;
        }
    }
}

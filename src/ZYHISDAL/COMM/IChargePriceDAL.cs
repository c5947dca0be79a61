using System.Collections.Generic;
using System.Data;
using ZYHISModel;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 计价项目（表 CHARGE_PRICE）
    /// </summary>
    public interface IChargePriceDAL
    {
        /// <summary>
        /// 按ID取计价项目，没有时为 null
        /// </summary>
        ChargePrice SelectChargePriceById(decimal chargeId);

        /// <summary>
        /// 按名称（含）、简拼或编码（开头）查院区（为空时不论院区）的计价项目及其各类项目名称、执行科室名称；isAll 为 "1" 时含作废的
        /// </summary>
        DataSet SelectChargPriceDsForWebService(string inputCode, string hospitalId, string isAll);

        /// <summary>
        /// 主计价项目（ID 逗号分隔）的子项目：CHARGE_PRICE_ID、CHILD_PRICE_ID、CHARGE_NAME、CHILD_PRICE、CHILD_AMOUNT
        /// </summary>
        DataSet SelectChargeChildPriceDs(string chargeIds);

        /// <summary>
        /// 医嘱项目对应的计价项目：计价项目各列，QUANTITY 为每单位医嘱的数量
        /// </summary>
        DataSet SelectChargePriceByOrderId(decimal orderId);

        /// <summary>
        /// 记一条主计价项目的子项目（数量为 MeasureNum）
        /// </summary>
        bool InsertChargePriceChild(ChargeGroup group);

        /// <summary>
        /// 指定（ID 逗号分隔）的收费项目
        /// </summary>
        IList<ChargePrice> SelectChargePriceList(string chargeIds);
    

        /// <summary>
        /// 计价项目的某类加价（表 CHARGE_SURCHARGE）：CHARGE_ID、SURCHARGE_TYPE、SPEC、PRICE
        /// </summary>
        DataSet SelectSurcharge(decimal chargeId, string surchargeType);

        /// <summary>
        /// 规格是否按毒麻标记加收系数（CHARGE_SURCHARGE 中有该规格的行）
        /// </summary>
        bool SelectIsDeriveSurchargeType(string spec);
    }
}

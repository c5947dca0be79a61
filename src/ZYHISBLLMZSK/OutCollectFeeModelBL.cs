using System.Collections.Generic;
using ZYHISModel;

namespace ZYHISBLLMZSK
{
    /// <summary>
    /// 门诊收款的内容：患者、费别、要收的临时收费
    /// </summary>
    public class OutCollectFeeModelBL
    {
        public decimal OutPatId { get; set; }

        public int ChargeClassId { get; set; }

        public IList<OutOrderChargeTmp> OutOrderChargeTmps { get; set; }

        /// <summary>
        /// 医保结算单号
        /// </summary>
        public string NetBillNo { get; set; }

        /// <summary>
        /// 收款来源：0 门诊收款 4 门诊取药处合并收费
        /// </summary>
        public string from_PrintOwnOrMzsk { get; set; }

        /// <summary>
        /// 订单类别（记入订单）
        /// </summary>
        public bool TradeClass { get; set; }

        /// <summary>
        /// 网上（平台）支付的订单
        /// </summary>
        public bool IsNet { get; set; }

        /// <summary>
        /// 1 时支付多于应收的部分充入患者账户
        /// </summary>
        public int IsNeedCardRecharge { get; set; }
    }
}

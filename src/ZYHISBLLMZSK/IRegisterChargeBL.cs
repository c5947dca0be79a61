using System.Collections.Generic;
using ZYHISModel;

namespace ZYHISBLLMZSK
{
    /// <summary>
    /// 挂号费
    /// </summary>
    public interface IRegisterChargeBL
    {
        /// <summary>
        /// 挂号类别的挂号费（初诊、复诊价），"1|金额"；挂号类别无效时 "0|原因"
        /// </summary>
        string GetRegisterChargeBaseAfterPreferential(ParamGetRegisterCharge paramGetRegisterCharge);

        /// <summary>
        /// 挂号要收的费用：挂号费不为 0 时一项（挂号类别的收费项目）；挂号类别无效时为 null。isPreTest 各调用方均传 false
        /// </summary>
        IList<OutCharge> GetNewRegisterCharges(ParamGetRegisterCharge paramGetRegisterCharge, bool isPreTest);

        /// <summary>
        /// 收挂号费：支付合计（收款减找零）须等于费用合计；开一张发票（各费用一条明细、各支付方式一笔支付），卡（患者账户，支付方式 2）
        /// 支付的部分从账户扣款（余额须够）；费用的 InvoiceId 回填，挂号记下挂号费；返回发票的 XML
        /// </summary>
        string SaveRegisterCharge(ParamSaveRegisterCharge paramSaveRegisterCharge);
    }
}

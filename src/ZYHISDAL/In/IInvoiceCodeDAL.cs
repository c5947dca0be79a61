using System;
using System.Data;

namespace ZYHISDAL.In
{
    /// <summary>
    /// 住院结算发票（表 IN_SETTLE_MAIN）
    /// </summary>
    public interface IInvoiceCodeDAL
    {
        /// <summary>
        /// 入院在时间范围内的结算发票（带患者、费别、科室、医生、操作员）；发票号、发票类型为空或 0 时不作条件，其余条件调用方均传空
        /// </summary>
        DataSet SelectSettleMainByConditions(decimal patInHosId, string invoiceCode, int invoiceType, string patInHosCode, DateTime beginTime, DateTime endTime,
            int settleType, string flagInvalid, string operatorId, string isMerge, string isBack, int chargeClassId, string deptId, string wardId, string memo);
    }
}

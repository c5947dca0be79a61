using System;
using System.Data;
using ZYHISModel;

namespace ZYHISDAL.In
{
    /// <summary>
    /// 住院预交金（押金）记录（表 PREPAY_RECORD）及其支付（表 PREPAY_PAYMENT_RECORD）
    /// </summary>
    public interface IPrepayDAL
    {
        /// <summary>
        /// 写入押金记录，返回其ID
        /// </summary>
        decimal InsertPrepayRecord(PrepayRecord model);

        bool InsertPrepayPaymentRecord(decimal prepayId, PrepayPaymentRecord model);

        /// <summary>
        /// 按ID取押金记录，没有时为 null
        /// </summary>
        PrepayRecord SelectPrepayRecord(decimal prepayId);

        /// <summary>
        /// 押金记录的支付（带支付方式名 PAY_TYPE_NAME）
        /// </summary>
        DataSet SelectPrepayPaymentRecord(decimal prepayId);

        /// <summary>
        /// 入院的押金记录
        /// </summary>
        DataSet SelectPrepayRecordByPatInHosId(decimal patInHosId);

        /// <summary>
        /// 把押金记录置为已作废（被 newPrepayId 冲回）
        /// </summary>
        bool UpdatePrepayIdBack(decimal prepayId, decimal newPrepayId);

        /// <summary>
        /// 入院的押金合计（入院记录与入院扩展信息的）加上 amount
        /// </summary>
        bool AddTotalPrepay(decimal patInHosId, decimal amount);

        /// <summary>
        /// 住院号或门诊卡号（门诊与住院同卡）对应各次入院在时间范围内的押金记录，每笔支付一行（PAY_TYPE_ID、PAY_TYPE_NAME、PAY_AMOUNT、CARD_CODE、BUSINESS_NO）
        /// </summary>
        DataSet SelectInPrepayRecord(string code, DateTime beginTime, DateTime endTime);

        /// <summary>
        /// 入院记录是否已有该支付业务号的押金
        /// </summary>
        bool IsExistPrepayRecord(decimal patInHosId, string businessNo);

        /// <summary>
        /// 支付业务号的押金记录及其支付，带入院记录的预交金合计 TOTAL_PREPAY
        /// </summary>
        DataSet QueryPrepayRecord(string businessNo);
    }
}

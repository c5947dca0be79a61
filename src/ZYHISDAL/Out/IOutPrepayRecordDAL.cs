using System;
using System.Data;
using ZYHISModel;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊预交金记录（表 OUT_PREPAY_RECORD）及其支付（表 OUT_PREPAY_PAYMENT_RECORD）
    /// </summary>
    public interface IOutPrepayRecordDAL
    {
        /// <summary>
        /// 写入预交金记录，返回其ID
        /// </summary>
        decimal InsertOutPrepayRecord(OutPrepayRecord model);

        bool InsertOutPrepayPaymentRecord(OutPrepayPaymentRecord model);

        /// <summary>
        /// 按ID取预交金记录，没有时为 null
        /// </summary>
        OutPrepayRecord SelectOutPrepayRecord(decimal outPrepayId);

        /// <summary>
        /// 预交金记录的支付：PAY_TYPE_ID、CARD_CODE、AMOUNT、BUSINESS_NO
        /// </summary>
        DataSet SelectOutPrepayPaymentRecord(decimal outPrepayId);

        /// <summary>
        /// 卡号对应患者在时间范围内的预交金记录，每笔支付一行（PAY_TYPE_ID、PAY_TYPE_NAME、PAY_AMOUNT、CARD_CODE、BUSINESS_NO）
        /// </summary>
        DataSet SelectOutPrepayRecord(string outPatCode, DateTime beginTime, DateTime endTime);

        /// <summary>
        /// 患者是否已有该支付业务号的预交金
        /// </summary>
        bool IsExistPrepayRecord(decimal patId, string businessNo);

        /// <summary>
        /// 支付业务号的预交金记录及其支付
        /// </summary>
        DataSet QueryPrepayRecord(string businessNo);
    }
}

using System.Data;
using ZYHISModel.COMM;

namespace ZYHISDAL.Charge
{
    /// <summary>
    /// 患者账户收支记录（表 PAT_ACCOUNT_RECORDS）
    /// </summary>
    public interface IPatAccountRecordsDAL
    {
        /// <summary>
        /// 按记录ID取，没有时为 null
        /// </summary>
        PatAccountRecords SelectPatAccountRecordsById(decimal recordId);

        /// <summary>
        /// 写入收支记录（余额为账户此时的余额），返回记录ID
        /// </summary>
        decimal InsertPatAccountRecords(PatAccountRecords model);

        /// <summary>
        /// 账户各资金属性的余额：FUND_PROP_ID、FUND_PROP_NAME、FLAG_BACK（可退）、BLANCE
        /// </summary>
        DataSet SelectFundPropBlance(decimal patAccountId);

        /// <summary>
        /// 记下收支记录的资金属性
        /// </summary>
        bool UpdateAmountProp(decimal recordId, int amountProp);
    }
}

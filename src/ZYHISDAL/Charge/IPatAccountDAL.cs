using ZYHISModel.COMM;

namespace ZYHISDAL.Charge
{
    /// <summary>
    /// 患者账户
    /// </summary>
    public interface IPatAccountDAL
    {
        /// <summary>
        /// 给患者开一个空账户，返回账户ID
        /// </summary>
        decimal InsertPatAccount(decimal outPatId);

        /// <summary>
        /// 患者虚拟账户（应急充值）余额合计
        /// </summary>
        decimal SelectVirtualBalance(decimal outPatId);

        /// <summary>
        /// 门诊患者的账户，没有时为 null
        /// </summary>
        PatAccount SelectPatAccountByOutPatId(decimal outPatId);

        /// <summary>
        /// 账户余额加上 amount（支出为负），记一条收支记录（amountType：3 消费），返回记录ID
        /// </summary>
        decimal AddPatAccountAmount(PatAccount patAccount, decimal cardId, decimal amount, int amountType, decimal invoiceId, string operatorId);

        /// <summary>
        /// 按账户ID取账户，没有时为 null
        /// </summary>
        PatAccount SelectPatAccountById(decimal patAccountId);

        /// <summary>
        /// 患者账户的虚拟（应急充值）余额加上 amount
        /// </summary>
        bool AddVirtualBalance(decimal outPatId, decimal amount);
    }
}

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
    }
}

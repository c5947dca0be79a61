using ZYHISModel;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊患者身份标示
    /// </summary>
    public interface IOutPatsIdentityDAL
    {
        /// <summary>
        /// 删除满足条件 strWhere（SQL 条件）的身份标示
        /// </summary>
        bool DeleteList(string strWhere);

        bool InsertOutPatsIdentity(OutPatsIdentity identity);
    }
}

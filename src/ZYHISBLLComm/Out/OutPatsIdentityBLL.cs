/*
 * Adds and deletes outpatient patient identity marks by handing each request straight to the
 * identity data-access object.
 */
using ZYHISDAL.Out;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm.Out
{
    /// <summary>
    /// 门诊患者身份标示业务
    /// </summary>
    public class OutPatsIdentityBLL : AbstractBLL
    {
        public OutPatsIdentityBLL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 删除满足 SQL 条件 strWhere 的身份标示
        /// </summary>
        public bool DeleteList(string strWhere)
        {
            // strWhere is passed through unchanged as the SQL condition, so an empty or over-broad
            // condition removes every row it matches.
            return GetDALInstance<IOutPatsIdentityDAL>().DeleteList(strWhere);
        }

        public bool AddOutPatsIdentity(OutPatsIdentity identity)
        {
            return GetDALInstance<IOutPatsIdentityDAL>().InsertOutPatsIdentity(identity);
        }
    }
}

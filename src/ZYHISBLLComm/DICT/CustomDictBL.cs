/*
 * Lists usages and frequencies that apply to an outpatient or inpatient range.
 */
using ZYHISModel;
using System.Data;
using ZYHISDAL.DICT;

namespace ZYHISBLLComm.DICT
{
    /// <summary>
    /// 通用字典（按类别取字典用基类的 GetDict）
    /// </summary>
    public class CustomDictBL : AbstractBLL
    {
        public CustomDictBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }
    

        /// <summary>
        /// 可用于某范围（useRange 1 门诊 2 住院；IN_USE_RANGE 为空或 0 的各范围都可用）的用法；其余参数不作条件
        /// </summary>
        public DataSet GetUsageByUserIdUseRange(string userSysId, string customType, int useRange, int usageClassId, int orderNo)
        {
            // Only the table name USAGES and useRange reach the DAL.
            return GetDALInstance<IDictListDAL>().SelectDictInUseRange("USAGES", useRange);
        }

        /// <summary>
        /// 可用于某范围（同上）的频次；其余参数不作条件
        /// </summary>
        public DataSet GetFrequencyByUserIdUseRange(string userSysId, string customType, int useRange)
        {
            // Same query as for usages, but on the FREQUENCIES table.
            return GetDALInstance<IDictListDAL>().SelectDictInUseRange("FREQUENCIES", useRange);
        }
    }
}

/*
 * Looks up drug usages by input code, turning the text row limit into an int for the DAL.
 */
using System.Data;
using ZYHISDAL.DICT;
using ZYHISModel;

namespace ZYHISBLLComm.DICT
{
    /// <summary>
    /// 用法
    /// </summary>
    public class UsagesForHerbalBL : AbstractBLL
    {
        public UsagesForHerbalBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 按输入码查药品用法，topNum 为最多条数
        /// </summary>
        public DataSet GetDrugUsages(string inputCode, string topNum)
        {
            // int.Parse throws if topNum is null or not a number.
            return GetDALInstance<IUsagesDAL>().SelectUsages(inputCode, int.Parse(topNum));
        }
    }
}

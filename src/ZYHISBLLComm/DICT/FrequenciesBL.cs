/*
 * Searches order frequencies by input code with a row limit.
 */
using System.Data;
using ZYHISDAL.DICT;
using ZYHISModel;

namespace ZYHISBLLComm.DICT
{
    /// <summary>
    /// 医嘱频次
    /// </summary>
    public class FrequenciesBL : AbstractBLL
    {
        public FrequenciesBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 按输入码查医嘱频次，topNum 为最多条数
        /// </summary>
        public DataSet GetOrderFrequencies(string inputCode, string topNum)
        {
            // topNum must be numeric text. A non-number makes int.Parse throw a FormatException,
            // and null throws an ArgumentNullException.
            return GetDALInstance<IFrequenciesDAL>().SelectFrequencies(inputCode, int.Parse(topNum));
        }
    }
}

/*
 * Contract for the common-key dictionary: a settable HISDataObj and the valid
 * admission-application validity classes.
 */
using System.Data;
using ZYHISModel;

namespace ZYHISDAL.DICT
{
    /// <summary>
    /// 公共字典
    /// </summary>
    public interface ICommKeyDictDAL
    {
        HISDataObj HisDataObj { get; set; }

        /// <summary>
        /// 有效的入院申请有效期类别（APPLICATION_CLASS_ID …）
        /// </summary>
        DataSet SelectApplication();
    }
}

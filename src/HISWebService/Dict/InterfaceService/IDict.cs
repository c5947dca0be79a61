using System.ServiceModel;

using System.ServiceModel.Web;
using ZYHISBLL;

namespace HISWebService.Dict
{
    /// <summary>
    /// GetUsage and GetFrequencies declare InValue with a capital I. The parameter name becomes the
    /// XML element name, so its case matters.
    /// </summary>
    [ServiceContract]
    public interface IDict
    {
        ///<summary>
        /// A sample service operation
        ///</summary>
        [OperationContract]
        void DoWork();

        /// <summary>
        /// 获取医嘱用量
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        [OperationContract]
        string GetUsage(string InValue);

        /// <summary>
        /// 获取医嘱期频
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        [OperationContract]
        string GetFrequencies(string InValue);
    }
}

using System.ServiceModel;

namespace HISWebService.BankHos
{
    /// <summary>
    /// Every query takes one inValue string and returns one string, so filters such as hospital or
    /// department travel inside the text. The operation name is part of each SOAP action, and
    /// renaming it breaks bound clients.
    /// </summary>
    [ServiceContract]
    public interface ISelderaYYService
    {
        /// <summary>
        /// 作一个简单的web的service测试
        /// </summary>
        [OperationContract]
        void DoWork();

        /// <summary>
        /// 获取系统可以访问的时间
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        [OperationContract]
        string GetTime(string inValue);

        /// <summary>
        /// 获取可以预约的医院
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        [OperationContract]
        string QueryHospital(string inValue);

        /// <summary>
        /// 获取某医院的科室信息
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        [OperationContract]
        string QueryDept(string inValue);

        /// <summary>
        /// 获取科室对应的医生信息
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        [OperationContract]
        string QueryDoctor(string inValue);

        /// <summary>
        /// 查询科室排班信息
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        [OperationContract]
        string QueryAdmSchedule(string inValue);
    }
}

using System.ServiceModel;
using ZYHISBLLComm;

namespace HISWebService.BankHos
{
    /// <summary>
    /// Both operations take and return one string. The parameter name inValue is the wire element
    /// name, so renaming it changes the message callers must send.
    /// </summary>
    [ServiceContract]
    public interface IRegisterWebService
    {
        ///<summary>
        /// A sample service operation
        ///</summary>
        [OperationContract]
        void DoWork();

        /// <summary>
        /// 预约挂号
        /// </summary>
        /// <param name="xml">入参</param>
        /// <returns>成功或出现错误相关信息，成功返回200，失败返回404</returns>
        [OperationContract]
        string ExecAppointmentRegister(string inValue);

        /// <summary>
        /// 卡取消预约挂号
        /// </summary>
        /// <param name="xml">入参</param>
        /// <returns>成功或出现错误相关信息，成功返回200，失败返回404</returns>
        [OperationContract]
        string CancelAppointmentRegister(string inValue);
    }
}

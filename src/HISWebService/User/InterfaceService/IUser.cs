/*
 * WCF contract in which every operation except DoWork returns a string. Most take one string
 * argument. GetAllHospitalInfo and GetUserInfoForThirdPartSystem take none, and
 * GetAuthorityPopedom takes two, userSysId and systemId.
 */
using System.ServiceModel;

namespace HISWebService.User
{
    // 注意: 使用“重构”菜单上的“重命名”命令，可以同时更改代码和配置文件中的接口名“IUser”。
    [ServiceContract]
    public interface IUser
    {
        /// <summary>
        /// Void, but still request-reply, as IsOneWay is not set.
        /// </summary>
        [OperationContract]
        void DoWork();
        /// <summary>
        /// The whole login request arrives in the single string strParamLogin.
        /// </summary>
        [OperationContract]
        string UserLogin(string strParamLogin);
        /// <summary>
        /// 获取用户信息(以近年6年医院名称和班牌数据为依据)
        /// </summary>
        /// <param name="hosName">医院名称</param>
        /// <returns></returns>
        [OperationContract]
        string GetUserInfo(string hosName);
        /// <summary>
        /// 获取用户主页路径
        /// </summary>
        /// <param name="userSysId"></param>
        /// <returns></returns>
        [OperationContract]
        string GetMainUrlForMzysz(string userSysId);

        [OperationContract]
        string GetAllUserInfo(string inValue);
        //获取所有医院信息
        [OperationContract]
        string GetAllHospitalInfo();

        /// <summary>
        /// The only two-argument operation in this contract.
        /// </summary>
        [OperationContract]
        string GetAuthorityPopedom(string userSysId, string systemId);

        //获得用户信息
        [OperationContract]
        string GetUserInfoByUserSysId(string userSysId);
        //获取用户信息(通过职工姓名拼音码)
        [OperationContract]
        string GetUserInfoByInputCode(string inValue);
        /// <summary>
        /// Like most operations here, it carries its whole request in one string.
        /// </summary>
        [OperationContract]
        string UserTransfer(string inValue);
        [OperationContract]
        string GetUserInfoForThirdPartSystem();
        /// <summary>
        /// 保存班别信息
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        [OperationContract]
        string SaveWatchScheduleInfo(string inValue);

        [OperationContract]
        string UpdateNewPassWord(string inValue);

        [OperationContract]
        string WriteInUserInfo(string inValue);
    }
}

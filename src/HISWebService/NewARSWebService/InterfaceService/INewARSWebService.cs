/*
 * WCF contract whose operations, apart from DoWork, each take exactly one string and return a
 * string, so every request and result format lives inside that text. Parameter names differ in
 * spelling and case (inValue, invalue, Invalue, xml). WCF uses them as message element names, so a
 * client must send each one exactly as declared.
 */
using System.ServiceModel;

namespace HISWebService.NewARSWebService
{
    /// <summary>
    /// No Name is set, so the contract is published under the interface name.
    /// </summary>
    [ServiceContract]
    public interface INewARSWebService
    {
        /// <summary>
        /// Void, but still request-reply, since IsOneWay is not set.
        /// </summary>
        [OperationContract]
        void DoWork();

        /// <summary>
        /// IUser declares an operation with the same name and signature. The two belong to separate
        /// contracts, so they do not clash.
        /// </summary>
        [OperationContract]
        string SaveWatchScheduleInfo(string inValue);
        //修改预约信息
        [OperationContract]
        string ModifyWatchScheduleInfo(string inValue);
        //删除预约信息
        [OperationContract]
        string DropWatchScheduleInfo(string inValue);
        //根据大卡号，卡类型获取该患者信息
        [OperationContract]
        string QueryHisPatientInfo(string inValue);
        //新增医生坐诊信息
        [OperationContract]
        string SaveRegisterResourcePool(string inValue);
        /// <summary>
        /// 修改坐诊信息
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        string ModifyRegisterResourcePool(string inValue);
        /// <summary>
        /// 批量新增医生挂号时段限号规则
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        string AddRegistrationLimits(string inValue);
        //获取证件类型信息
        [OperationContract]
        string GetHisCardTypeInfo(string inValue);
        /// <summary>
        /// 获得某个医生当天全天的上班时间
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        string GetDocAllDayRegister(string inValue);
        //根据医生类型，科室,及预约时间，时间段、坐诊医生、限号人数等得到信息
        //获取医生的坐诊信息
        [OperationContract]
        string GetOutPatPreRegisterInfo(string inValue);
        /// <summary>
        /// 判断医生某天某些时间段可否使用
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        string GetDocRegisterTiemDianIsCanUse(string inValue);

        //获取所有医生的号数
        [OperationContract]
        string GetOutPatAccuracyRegisterInfo(string inValue);

        //获取医生号数信息
        [OperationContract]
        string GetRegisterInfoByDocId(string inValue);

        //挂号确认
        [OperationContract]
        string ExecRegister(string xml);

        //挂号类别查询
        [OperationContract]
        string QueryRegisterClassInfo(string invalue);

        //查询出坐诊医生信息
        [OperationContract]
        string QueryWatchScheduleDocInfo(string Invalue);

        //查询出医生所在组下的所有挂号科室信息
        [OperationContract]
        string QueryAllDeptInfo(string Invalue);
    }
}

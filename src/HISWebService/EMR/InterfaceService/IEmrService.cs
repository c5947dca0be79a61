using System.ServiceModel;

namespace HISWebService.EMR
{
    /// <summary>
    /// SavePatAllergenRecord gives UserSysId a C# default of empty string. That default belongs to
    /// in-process callers only and is not part of the published contract.
    /// ModifyRegisterForIsWriteEmrById passes registerId, outPatId and IsWritedEmr as strings, so
    /// their values are not checked by the contract. Most other operations take a BusiCode and
    /// InValue pair of plain strings. GetLastAllergenRecord names its parameter OUT_PAT_ID, and
    /// that exact upper-case element name is what callers send. Parameter names and order form each
    /// request wrapper, so renaming or reordering them changes the message.
    /// </summary>
    [ServiceContract]
    public interface IEmrService
    {
        ///<summary>
        /// A sample service operation
        ///</summary>
        [OperationContract]
        void DoWork();

        /// <summary>
        /// 修改门诊病历状态
        /// </summary>
        /// <param name="registerId">挂号Id</param>
        /// <param name="outPatId">门诊患者Id</param>
        /// <param name="IsWritedEmr">是否写病历</param>
        /// <returns></returns>
        [OperationContract]
        string ModifyRegisterForIsWriteEmrById(string registerId,string outPatId, string IsWritedEmr);

        /// <summary>
        /// 修改门诊病历状态
        /// </summary>
        /// <param name="registerId"></param>
        /// <param name="IsWritedEmr"></param>
        /// <param name="BusiCode">暂无意义</param>
        /// <returns></returns>
        [OperationContract]
        string ModifyRegisterForIsWriteEmrByIdNew(string BusiCode, string InValue);

        /// <summary>
        /// 床位操作
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="WardId"></param>
        /// <param name="PatInHosId"></param>
        /// <param name="UserSysId"></param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        [OperationContract]
        string InPatBedOperation(string BusiCode, string WardId, string PatInHosId, string UserSysId,string InValue);

        /// <summary>
        /// 获取诊断列表
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        [OperationContract]
        string GetDiagnosis(string BusiCode, string InValue);

        /// <summary>
        /// 获取手术列表
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        [OperationContract]
        string GetSurgeries(string BusiCode, string InValue);

        /// <summary>
        /// 获取药品点评列表
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        [OperationContract]
        string GetPrescriptionsComment(string BusiCode, string InValue);

        /// <summary>
        /// 写病历反馈药品点评
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        [OperationContract]
        string SaveCommentFeedBack(string BusiCode, string InValue);

        /// <summary>
        /// 获取医嘱列表
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        [OperationContract]
        string ConsultationOrderSelection(string BusiCode, string InValue);


        /// <summary>
        /// 获取药品用法和医嘱执行频率
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        [OperationContract]
        string ConsultationDrugUsagesAndOrderFrequencies(string BusiCode, string InValue);

        /// <summary>
        /// 最新的一条过敏史
        /// </summary>
        /// <param name="OUT_PAT_ID">门诊ID</param>
        /// <returns></returns>
        [OperationContract]
        string GetLastAllergenRecord(string OUT_PAT_ID);


        /// <summary>
        /// 记录过敏史,当存在且已录的过敏原重新录入则实做修改
        /// 禁忌症规则：当一个病人存在药物过敏史记录时，系统应自动判断与该药物存在同药药理分类、或同通用药品分类或同抗菌药物-分类的药品以及进行配伍禁忌。
        /// 服用这些药物时，系统应提示医生该患者存在禁忌反应，并列出系统中现有的禁忌与过敏原药物。
        /// 翻译比重：药理分类(20%);通用名(30%);分类名(50%)
        /// </summary>
        /// <param name="AllergenId">过敏原编号</param>
        /// <param name="AllergenReactionId">反应等级编号</param>
        /// <param name="OutPatId">门诊病人ID</param>
        /// <param name="AllergenMemo">过敏原备注</param>
        /// <returns></returns>
        [OperationContract]
        string SavePatAllergenRecord(string OutPatId, string DocRegisterId, string PatAllergenRecordId, string AllergenId, string AllergenReactionId, string AllergenMemo, string UserSysId="");


        /// <summary>
        /// 删除过敏记录
        /// </summary>
        /// <param name="AllergenRecordId"></param>
        /// <returns></returns>
        [OperationContract]
        string DeleteAllergenRecord(string AllergenRecordId);

    }
}

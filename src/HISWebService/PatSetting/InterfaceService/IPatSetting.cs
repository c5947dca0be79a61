/*
 * WCF contract in which every operation except DoWork returns a string, and most take one inValue
 * string holding the whole request. The exceptions carry extra typed arguments:
 * CreatOutPatInfoWithIdentity adds IdentityList, GetInPatInfoQuery adds a leading BusiCode,
 * ModifyInPatDaySurgery takes an int flag, and UpdatePatInfoMedicaltypeid takes a decimal id.
 */
using System;
using System.ServiceModel;

namespace HISWebService.PatSetting
{
    // 注意: 使用“重构”菜单上的“重命名”命令，可以同时更改代码和配置文件中的接口名“IPatSetting”。
    [ServiceContract]
    public interface IPatSetting
    {
        /// <summary>
        /// Request-reply despite returning nothing, because IsOneWay keeps its default.
        /// </summary>
        [OperationContract]
        void DoWork();
        //获取可用的门诊号
        [OperationContract]
        string GetOutPatId(string inValue);
        //建立门急诊患者信息
        [OperationContract]
        string CreatOutPatInfo(string inValue);
        /// <summary>
        /// 专用接口
        /// </summary>
        /// <param name="inValue">
        /// 
        ///        <BindValue><PatName></PatName><OpCardId></OpCardId><Sex></Sex><IdCardNo></IdCardNo><Age></Age><DocSysId></DocSysId>
        ///        <DeptId></DeptId><BusinessType></BusinessType><RegisterClass></RegisterClass><RegisterClassGroup></RegisterClassGroup><FlagCharge></FlagCharge>
        ///        <ClinicType></ClinicType><PatPhoneNum> </PatPhoneNum><PatNation></PatNation><NewValue></NewValue><OldRegisterId></OldRegisterId>
        ///        <ClinicPositionId></ClinicPositionId><OriginalInpatientId></OriginalInpatientId><ConfirmBillNo></ConfirmBillNo><AccountLockedMessage></AccountLockedMessage>
        ///        <RegMsg></RegMsg><ApplyRefundNumber></ApplyRefundNumber><PayChannel></PayChannel><RegisterSerialNumber></RegisterSerialNumber><FongCardType></FongCardType><InBalanceNo></InBalanceNo></BindValue>
        /// </param>
        /// <returns>String</returns> 
        [OperationContract]
        string CreatOutPatInfoForFY(string inValue);
        //建立病人信息
        [OperationContract]
        string CreatOutPatInfoWithIdentity(string inValue, string IdentityList);
        //修改门急诊患者信息
        [OperationContract]
        string ModiOutPatInfo(string inValue);
        //获取门急诊患者信息
        [OperationContract]
        string GetOutPatInfo(string inValue);
        /// <summary>
        /// Same one-string shape as GetOutPatInfo. GetInPatInfoQuery below differs only by a
        /// leading BusiCode argument.
        /// </summary>
        [OperationContract]
        string GetInPatInfo(string inValue);
        /// <summary>
        /// BusiCode comes before inValue here, so a client of GetInPatInfo cannot switch to this
        /// operation by changing the name alone.
        /// </summary>
        [OperationContract]
        string GetInPatInfoQuery(string BusiCode, string inValue);
        //基础平台-住院患者建档申请
        [OperationContract]
        string ApplicationhospitalizedAdd(string inValue);
        //急诊患者建档
        [OperationContract]
        string EmergencyOutPatInfo(string inValue);
        //查询单位对照表
        [OperationContract]
        string QueryCompany(string inValue);
        //病案系统查看患者信息
        [OperationContract]
        string MedicalRecordOutPatInfo(string inValue);
        //住院患者日间手术
        [OperationContract]
        string ModifyInPatDaySurgery(string patInHosIds, int flagDaySurgery);

        /// <summary>
        /// The only operation here with a decimal argument. The parameter names Outpatid and
        /// usersysid are lower-cased and must be sent with that exact casing.
        /// </summary>
        [OperationContract]
        string UpdatePatInfoMedicaltypeid(decimal Outpatid, string Medicaltypeid, string usersysid);

    }



}

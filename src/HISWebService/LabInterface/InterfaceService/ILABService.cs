/*
 * Declares a WCF service contract for remote callers. Apart from DoWork, every operation returns a
 * string, and parameters are only string, decimal, int or bool, so any structured request or
 * result has to travel as text inside strings such as InValue. Many operations open with BusiCode
 * and end with InValue, but the shapes vary, so each signature must be matched exactly. The
 * interface keeps no state and sets no order of calls; both are left to the implementing class.
 */
using System;
using System.ServiceModel;

namespace HISWebService.LabInterface
{
    /// <summary>
    /// No Name or Namespace is set, so WCF publishes the contract under the interface name and its
    /// default namespace. Renaming the interface or any method changes what existing clients must
    /// call.
    /// </summary>
    [ServiceContract]
    public interface ILABService
    {
        /// <summary>
        /// IsOneWay keeps its default of false, so even this void, parameterless call is
        /// request-reply. The caller waits for the reply or a fault.
        /// </summary>
        [OperationContract]
        void DoWork();
        //住院医嘱保存
        [OperationContract]
        string LABInOrders(string BusiCode, decimal PatInHosId, string OrderDocId, string OrderDeptId, int OrderStatus, string InValue);
        //住院医嘱确认
        [OperationContract]
        string LABInOrdersSign(string BusiCode, int orderType, string OrderMainIdStr, decimal PatInHosId, string UserSysId, string InValue);
        //住院医嘱删除
        [OperationContract]
        string LABInOrdersDel(string BusiCode, string OrderMainIdStr, decimal PatInHosId, string IsUpdateOrderStatus, string UserSysId, string InValue);
        //住院医嘱提前停嘱
        [OperationContract]
        string LABInOrdersStop(string BusiCode, string OrderMainIdStr, decimal PatInHosId, string UserSysId, string InValue);
        //住院医嘱撤销停嘱
        [OperationContract]
        string LABInOrdersCancelStop(string BusiCode, string OrderMainIdStr, decimal PatInHosId, string UserSysId, string InValue); 
        //住院医嘱复制
        [OperationContract]
        string LABInOrdersCopy(string BusiCode, string OrderMainIdStr, decimal PatInHosId, string UserSysId, string InValue);  
        //住院医嘱粘贴
        [OperationContract]
        string LABInOrdersPaste(string BusiCode, string OrderMainIdStr, string UserSysId, decimal oldPatInHosId, decimal patInHosId, string targetOrderType, string InValue);
        //门诊医嘱保存
        [OperationContract]
        string LABOutOrders(string BusiCode, decimal OutPatId, decimal CardId, decimal RegisterId, string OrderDocId, int OrderStatus, string InValue);
        //门诊医嘱确认
        [OperationContract]
        string LABOutOrdersSign(string BusiCode, String UserSysId, decimal OutPatId, string PresCode, string PrescriptionType, string InValue);
        //门诊医嘱取消
        [OperationContract]
        string LABOutOrdersCancel(string BusiCode, String UserSysId, decimal OutPatId, string PresCodeOrOrderIdList, string InValue);

        //住院计费划价
        [OperationContract]
        string LABInCharge(string BusiCode, decimal PatInHosId, string InOrderIdStr, string UserSysId, string InValue);

        //批量住院计费
        [OperationContract]
        string LABBatchInCharge(string BusiCode, string PatInHosIdAndInOrderIdStrXML, string UserSysId, string InValue);

        //门诊计费划价
        [OperationContract]
        string LABOutCharge(string BusiCode, string InvoiceDetailIdStr, string UserSysId, string InValue);
        //住院退费计费
        [OperationContract]
        string LABInRefund(string BusiCode, decimal PatInHosId, string TreatIdStr, string UserSysId, string InValue);

        /// <summary>
        /// Has the same five parameters, in the same order and types, as LABInRefund. WCF accepts
        /// both because the operation names differ, and a caller chooses one by name.
        /// </summary>
        [OperationContract]
        string LABInRefundNew(string BusiCode, decimal PatInHosId, string TreatIdStr, string UserSysId, string InValue);
        //门急诊退费
        [OperationContract]
        string LABOutRefund(string BusiCode, string InvoiceDetailIdStr, string InValue);

        //保存标本条码
        [OperationContract]
        string LABUpdateFlagBarcode(string BusiCode, string TreatIdStr, string InValue);

        /// <summary>
        /// The orders arrive as one string, OrderIdStr, rather than as a list. The contract does
        /// not express how several ids are separated inside it.
        /// </summary>
        [OperationContract]
        string LABRemoveOrders(string BusiCode, string OrderIdStr, string InValue);

        /// <summary>
        /// Same shape as LABRemoveOrders: BusiCode, then one string carrying the record ids, then
        /// InValue.
        /// </summary>
        [OperationContract]
        string LABRemoveRefundRecord(string BusiCode, string RefundRecordIdStr, string InValue);

        /// <summary>
        /// Passes the operator id as its own argument, beside InValue.
        /// </summary>
        [OperationContract]
        string SaveChargePrice(string BusiCode, string OperatorId, string InValue);

        /// <summary>
        /// Has no id argument at all, so everything beyond BusiCode has to come inside InValue.
        /// </summary>
        [OperationContract]
        string SaveOrderTrack(string BusiCode,string InValue);

        //******************************************2014.2.10调用门诊登记*************************
        [OperationContract]
        string AddRegister(string BusiCode, string patId, string docId, string deptId, string registerClassId, string flagCharge, string InValue);
        //生成处方号
        [OperationContract]
        string CreatePresCode(string BusiCode, string patId, string InValue);

        #region 获取指定的配置信息的值
        //获取指定的配置信息的值
        [OperationContract]
        string GetHisConfig(string BusiCode, string ConfigName, string ConfigValue, string InValue);
        #endregion
        //判断该患者今日是否已经下过这个医嘱
        [OperationContract]
        string CheckIsHaveOrderToday(string BusiCode, string PatId, string OrderId, string InValue);

        #region 外部调用查询
        //新增会诊申请及记录时需要 查询门诊挂号记录数据 替他同卡号的数据
        [OperationContract]
        string OutPatInfoQuery(string InValue);
        /// <summary>
        /// Like OutPatInfoQuery and ChargePriceQuery in this region, it takes a single InValue with
        /// no BusiCode. The whole query is carried in that one string.
        /// </summary>
        [OperationContract]
        string InPatInfoQuery(string InValue);
        //Added for manual input
        [OperationContract]
        string ChargePriceQuery(string InValue);
        #endregion

        /// <summary>
        /// Takes a single string. Unlike most LAB-prefixed operations in this contract, it has no
        /// BusiCode argument.
        /// </summary>
        [OperationContract]
        string LABAddRequestForm(string InValue);

        /// <summary>
        /// The whole request comes in one string named paraXml. WCF uses parameter names as message
        /// element names, so callers must send paraXml rather than InValue.
        /// </summary>
        [OperationContract]
        string LABInChargeNotInOrders(string paraXml);

        /// <summary>
        /// Takes the same first four parameters as LABInCharge (BusiCode, decimal PatInHosId,
        /// InOrderIdStr, UserSysId) but has no InValue. It cannot receive anything beyond those
        /// four values.
        /// </summary>
        [OperationContract]
        string ZYRevocationBilling(string BusiCode, decimal PatInHosId, string InOrderIdStr, string UserSysId);

        /// <summary>
        /// Identifies the outpatient by a decimal outPatId and the items by the single string
        /// InvoiceDetailIdStr. There is no InValue.
        /// </summary>
        [OperationContract]
        string MZRevocationBilling(string BusiCode, string InvoiceDetailIdStr, decimal outPatId, string UserSysId);

        /// <summary>
        /// Adds a bool flagOnlyChangeStatus to MZRevocationBilling's parameters. WCF matches
        /// operation names exactly as declared, so callers must use MZRevocationBilingNew verbatim.
        /// </summary>
        [OperationContract]
        string MZRevocationBilingNew(string BusiCode, string InvoiceDetailIdStr, decimal outPatId, string UserSysId, bool flagOnlyChangeStatus);

        //挂号对接
        [OperationContract]
        string AddRegistrationAndDocRegister(string BusiCode, string patId, string docId, string deptId, string InValue);

        //发药
        [OperationContract]
        string ExecInsertDispenseInfo(string BusiCode, string patInHosIdStr, string inOrderIdStr, string userSysIdStr, string InValue);
        /// <summary>
        /// Here the patient id is the string patId, while several operations above take patient ids
        /// as decimal. The refund ids travel together as one string.
        /// </summary>
        [OperationContract]
        string ExecRefundRecord(string BusiCode, string patId,string ReundIdList, string userSysId, string inValue);
        //药房退药
        [OperationContract]
        string ApplyDrugSer(string busiCode, decimal PatInHosId, decimal PatId, string WardId, string UserSysId, string ReType, string refundReasonHZ, string InValue);
        /// <summary>
        /// Unlike most BusiCode operations here, it has no InValue; ward and order id are separate
        /// strings. The first parameter is spelled busiCode, and element names are case-sensitive.
        /// </summary>
        [OperationContract]
        string StopOrders(string busiCode, decimal PatInHosId, string UserSysId, string InOrderId, string WardId);
        //药品退药
        [OperationContract]
        string RefundInterface(string busiCode, decimal PatInHosId, decimal PatId, string WardId, string UserSysId, string InValue);

       //急诊调用登记
        [OperationContract]
        string AddRegistrEmergency(string BusiCode, string patid, string operatorId, string deptId, string Invalue);

        //统一收费接口
        [OperationContract]
        string EmergencyCentral(string BusiCode, string OperatorId, string Outpatid, string InValue);

        //门诊叫号 挂号
        [OperationContract]
        string AddDocRegister(string BusiCode, string patId, string docId, string deptId, string registerid);
        /// <summary>
        /// Takes OutPatId as a string, although LABOutOrders declares a parameter of the same name
        /// as decimal.
        /// </summary>
        [OperationContract]
        string GetChargeClassInfo(string OutPatId);

        //检验登记状态
        [OperationContract]
        string LABUpdateReportStatus(string BusiCode, string InvoiceDetailIdStr,int  Status);


        /// <summary>
        /// Mixes decimal ids, a string card number and an int cardType. No BusiCode or InValue is
        /// passed.
        /// </summary>
        [OperationContract]
        string CheckRegisterStatusByRegisterId(decimal registerId, decimal outPatId,string outCardNo, int cardType);


        //挂号次日退次日退移到医生那边
        //医生退费之后小药房退费
        [OperationContract]
        string CancelBackCost(string RefundIds,string UserSysId);

        //20210120 护理站医嘱新增接口
        [OperationContract]
        string GetInPatForCopyDocOrder(string wardId, string userSysId);

        /// <summary>
        /// Takes four plain strings, with patients and order mains each packed into a single
        /// string. Any list format inside them is not expressed by the contract.
        /// </summary>
        [OperationContract]
        string NurseCopyDocOrderService(string PatInHosIdStr,string wardId,string cureOrderRelationOrderMainIdStr, string userSysId);

        /// <summary>
        /// Takes thirteen string parameters. The Is- switches are strings rather than bool, so the
        /// contract does not limit their values; what text counts as set is up to the
        /// implementation.
        /// </summary>
        [OperationContract]
        string DoCopyDocOrderService(string IsLongAutoExec,
                                            string IsTempAutoExec,
                                            string IsTempDrugSignForYZD,
                                            string IsTempCrueSignForYZD, 
                                            string DocOrderIdList,
                                            string PatInHosIdList,
                                            string OrderMainIdList,
                                            string IsCopyToTemp,
                                            string IsDeleteOutHospitalOrderReq,
                                            string TomorrowOutHospitalPatInHosIdList,
                                            string WardId, 
                                            string UserSysId,
                                            string InValue);

        /// <summary>
        /// Takes three plain strings with no BusiCode or InValue. trackMemo travels alongside the
        /// order ids and the user id.
        /// </summary>
        [OperationContract]
        string BackDocOrderService(string orderMainIds, string trackMemo, string userSysId);

        #region LisWebService
        //门诊病历保存
        [OperationContract]
        string LABOutSaveDiagnose(string BusiCode,string DocSysId, decimal OutPatId, decimal RegisterId, decimal DocRegisterId, string InValue);

        //门诊医嘱删除
        [OperationContract]
        string LABOutOrdersDel(string BusiCode, string UserSysId, decimal OutPatId, decimal OutCardId, string MainOrderIdList);

        //更新门诊处方状态
        [OperationContract]
        string LABUpdateOutPresInfoStatus(string PresCode, int NewStatus);

        /// <summary>
        /// Takes only BusiCode, UserSysId and InValue, so the records to act on must be described
        /// inside InValue.
        /// </summary>
        [OperationContract]
        string LABOrderExecRecord(string BusiCode, string UserSysId, string InValue);
        //获取用药途径信息
        [OperationContract]
        string LABQueryUsages(string userSysId);

        //获取执行频率信息
        [OperationContract]
        string LABQueryFrequencies(string userSysId);


        //查询门诊医嘱申请
        [OperationContract]
        string LABQueryOutOrders(string inVal);


        #endregion
        //住院退费转划价
        [OperationContract]
        string LABInRefundAndInCharge(string BusiCode, decimal PatInHosId, string InOrderIds, string UserSysId, string InValue);



        /// <summary>
        /// Mirrors LABOutOrders parameter for parameter. Here OutPatId, CardId, RegisterId and
        /// OrderStatus are strings instead of decimal and int, so callers holding text need no
        /// conversion.
        /// </summary>
        [OperationContract]
        string LABOutOrdersForCybenix(string BusiCode, string OutPatId, string CardId, string RegisterId, string OrderDocId, string OrderStatus, string InValue);

        //缴费管理界面也取消押金费用，用于价表修改后的费用重算押金
        [OperationContract]
        string CancelOutHospitalPresInfo(string inValue, string operatorId);

        /// <summary>
        /// The inValue = "" default only applies to C# code that calls the implementation directly;
        /// WCF metadata does not carry C# defaults, so generated clients still send the argument.
        /// Dates are plain strings, while OrderType and IsCanSelCharge are int.
        /// </summary>
        [OperationContract]
        string GetPatChargeCost(string UserSysId, string WardId, string PatInHosIds, int OrderType, int IsCanSelCharge, string beginDate, string endDate, string inValue = "");



        //地震核酸检测登记
        [OperationContract]
        string SaveNucleicAcidDetection(string userSysId, string inValue);

        //预约台接诊
        [OperationContract]
        string AppointmentClinicAddRegisters(string inValue);

        //获取患者最近的药品分管系统
        [OperationContract]
        string GetTheLastPresOutOrderInfoByPat(string inValue);


        /// <summary>
        /// Takes six string arguments with no BusiCode or InValue. LABOutOrdersCopyNew takes a
        /// different set (presCode and PrescriptionType instead of OrderIDList), so the two are not
        /// interchangeable.
        /// </summary>
        [OperationContract]
        string LABOutOrdersCopy(string OrderIDList, string PatID, string CardID, string RegisterId, string DocRegisterId, string DocId);
        //20230420新接口
        [OperationContract]
        string LABOutOrdersCopyNew(string presCode, string PatId, string PrescriptionType, string DocId, string RegisterId, string DocRegisterId, string CardId);

        //根据门诊号获取医嘱
        [OperationContract]
        string GetOrderInfoByOutPatId(string outPatId);

        //根据医嘱获取药品
        [OperationContract]
        string QueryDrugInfoByOrder(string paramJson);

        //取消已划价医嘱
        [OperationContract]
        string CancelOutOrderCost(string paramJson);


    }


}

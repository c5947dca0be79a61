/*
 * Receives an interoperability message as an action name plus an XML string, identifies the
 * calling staff account from the message, and hands the message to a business-logic handler chosen
 * by the action. Empty arguments, an unknown or voided account, and a disabled
 * document-registration switch each end the call early with a small XML error envelope whose
 * IsFlag is 0. Before dispatch, the data object is given the user id, hospital and department of
 * the account, and the handler is built with that object and the action. Handler methods return
 * nothing here; the reply is read afterwards from the handler's GetSuccessOrFailure, so dispatch
 * happens before that call.
 */
using System;
using System.Xml;
using ZYHISModel;
using ZYHISBLLComm;
using ZYUtilTools;

namespace HISWebService.ServiceforHLHT
{
    /// <summary>
    /// 服务类：为互联互通开发的HIS服务
    /// </summary>
    public class ServiceforHuLianHuTong : ZYHISBLLComm.AbstractBLL, IServiceforHuLianHuTong
    {
        /// <summary>
        /// Empty body; calling it has no effect.
        /// </summary>
        public void DoWork()
        {
        }

        /// <param name="action">文档类型标识符</param>
        /// <param name="message">只支持标准格式的xml字符串</param>
        public string HIPMessageServer(string action, string message)
        {
            // Only an exact empty string is rejected here; a null message passes this check. The
            // message is checked before the action, so when both are empty the message error is
            // returned.
            if (message == string.Empty)
            {
                return "<data><error>message参数为空</error><IsFlag>0</IsFlag><source></source></data>";
            }

            if (action == string.Empty)
            {
                return "<data><error>action参数为空</error><IsFlag>0</IsFlag><source></source></data>";
            }

            //工作人员系统账号信息对象
            SystemUser tempSystemUser;

            //创建一个XmlDocument实例xmldoc
            XmlDocument xmldocStep = new XmlDocument();
            // With no resolver set, the parser does not fetch external DTDs or entities that the
            // message references.
            xmldocStep.XmlResolver = null;

            // Parsing and the userSysId lookup happen before the try block, so malformed XML or a
            // missing data/userSysId node raises an exception to the caller instead of returning
            // an error envelope.
            xmldocStep.LoadXml(message);

            //定义本服务中需要的参数

            //用户识别
            string sUserSysId = xmldocStep.SelectSingleNode("//data//userSysId").InnerText;
            
            // A data object is created only when none exists yet; later calls on the same instance
            // reuse it and overwrite its user, hospital and department below.
            if(hisDataObj==null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }

            hisDataObj.UserSysId = sUserSysId;


            SystemUserBL systemUserBLTemp = new SystemUserBL(hisDataObj);//工作人员系统账号信息业务逻辑类

            tempSystemUser = systemUserBLTemp.GetSystemUserById(sUserSysId);
            // The lookup result is stored on the base data object before the null check, so a
            // failed lookup leaves null assigned there.
            base.HisDataObj.SystemUser = tempSystemUser;

            if (tempSystemUser == null)
            {
                return "<data><error>获取工作人员系统账号信息模型失败！</error><IsFlag>0</IsFlag><source></source></data>";
            }

            // An account that was found but is marked voided is still rejected.
            if (tempSystemUser.IsInvalid == true)
            {
                return "<data><error>工作人员系统账号信息已经作废！</error><IsFlag>0</IsFlag><source></source></data>";
            }

            // Hospital and department are taken from the account, not from the message. They are
            // set before the handler is constructed with this data object.
            hisDataObj.HospitalId = tempSystemUser.HospitalId;
            hisDataObj.DeptId = tempSystemUser.DeptId;
            ServiceforHuLianHuTongBL temp = new ServiceforHuLianHuTongBL(hisDataObj, action);

            // Read once per call, but only the two document-set actions consult it. Any value
            // other than exactly "1" disables them.
            string IsOpenRegisterEMR = ConfigPip.GetConfigValueForValue("HuLianHuTongServersConfig", "IsOpenRegisterEMR");

            try
            {
                // Matching is exact and case-sensitive, so "patientregistryaddrequest" in lower
                // case matches nothing. An action with no case runs no handler and falls through
                // to GetSuccessOrFailure.
                switch (action)
                {
                    //患者注册新增
                    case "PatientRegistryAddRequest"://消息来源：所有开放平台
                        temp.PatientRegistryAddRequest(message);
                        break;
                    case "PatientRegistryReviseRequest"://消息来源：所有开放平台
                        temp.PatientRegistryReviseRequest(message);
                        break;
                    //决议为来自不同病人
                    case "PatientRegistryDuplicatesResolved"://消息来源：所有开放平台
                        temp.PatientRegistryDuplicatesResolved(message);
                        break;
              
                    case "PatientRegistryFindCandidatesQuery"://消息来源：所有开放平台
                        temp.PatientRegistryFindCandidatesQuery(message);
                        break;

                    //医务人员新增消息
                    case "AddProviderRequest"://消息来源：社区服务平台
                        temp.AddProviderRequest(message);
                        break;
                    //医务人员修改消息处理
                    case "UpdateProviderRequest"://消息来源：社区服务平台
                        temp.UpdateProviderRequest(message);
                        break;


                    case "ProviderDetailsQuery"://消息来源：社区服务平台
                        temp.ProviderDetailsQuery(message);
                        break;
                    //机构新增消息
                    case "AddOrganizationRequest"://消息来源：社区服务平台
                        temp.AddOrganizationRequest(message);
                        break;
                    //机构修改消息处理
                    case "UpdateOrganizationRequest"://消息来源：社区服务平台
                        temp.UpdateOrganizationRequest(message);
                        break;
                    case "OrganizationDetailQuery"://消息来源：社区服务平台
                        temp.OrganizationDetailQuery(message);
                        break;

                    case "AddActOrder"://消息来源：社区服务平台
                        temp.AddActOrder(message);
                        break;
                    case "ActOrderQuery":
                        temp.ActOrderQuery(message);
                        break;
                    //门诊接诊接触消息
                    case "AmbulatoryEncounterStarted"://消息来源：所有开放平台
                        temp.AmbulatoryEncounterStarted(message);
                        break;
                    case "FindAmbulatoryEncountersQuery":
                        temp.FindAmbulatoryEncountersQuery(message);
                        break;

                    //住院接诊接触消息
                    case "InpatientEncounterStarted"://消息来源：所有开放平台
                        temp.InpatientEncounterStarted(message);
                        break;
                    case "FindEncountersStartedQuery":
                        temp.FindEncountersStartedQuery(message);
                        break;
                    //住院出院接触消息
                    case "InpatientEncounterCompleted"://消息来源：所有开放平台（无）
                        temp.InpatientEncounterCompleted(message);
                        break;
                    case "FindEncountersCompletedQuery"://消息来源：所有开放平台
                        temp.FindEncountersCompletedQuery(message);
                        break;
                    //接收文档集消息
                    case "ProvideAndRegisterDocumentSet-b":
                        // Because this returns directly, the handler's result is never read for a
                        // disabled registration.
                        if (IsOpenRegisterEMR != "1")
                        {
                            return "<data><error>RegisterEMR未开启</error><IsFlag>0</IsFlag><source></source></data>";
                        }
                        temp.ProvideAndRegisterDocumentSet_Simple(message);
                        break;
                    // The "-cf" variant calls a different handler method from plain "-b", behind
                    // the same switch.
                    case "ProvideAndRegisterDocumentSet-b-cf":
                        if (IsOpenRegisterEMR != "1")
                        {
                            return "<data><error>RegisterEMR未开启</error><IsFlag>0</IsFlag><source></source></data>";
                        }
                        temp.ProvideAndRegisterDocumentSetZYCF_Simple(message);
                        break;
                    case "OutpatientSettlementAdd"://消息来源：社区服务平台
                        temp.OutpatientSettlementAdd(message);
                        break;
                    case "VisitingCardInfoAdd":
                        temp.VisitingCardInfoAdd(message);
                        break;
                    case "VisitingCardInfoUpdate":
                        temp.VisitingCardInfoUpdate(message);
                        break;
                    case "VisitingCardInfoSelect":
                        temp.VisitingCardInfoSelect(message);
                        break;
                    case "SourceSchedulingInsert":
                        temp.SourceSchedulingInsert(message);
                        break;
                    case "SourceSchedulingUpdate":
                        temp.SourceSchedulingUpdate(message);
                        break;
                    case "SourceSchedulingSelect":
                        temp.SourceSchedulingSelect(message);
                        break;
                    case "Inpatienttransferinsert":
                        temp.Inpatienttransferinsert(message);
                        break;
                    case "InpatienttransferUpdate":
                        temp.InpatienttransferUpdate(message);
                        break;
                    case "InpatienttransferSelect":
                        temp.InpatienttransferSelect(message);
                        break;


                }
            }
            catch (Exception ex)
            {
                // The error element carries both the exception message and its full ToString text,
                // and that text already includes the message again plus the stack trace.
                return "<data><error>" + ex.Message + ex.ToString() + "</error><IsFlag>0</IsFlag><source></source></data>";

            }

            // Returns whatever the handler recorded during dispatch. This is also the reply for
            // actions that match no case.
            return temp.GetSuccessOrFailure();
        }
    }
}

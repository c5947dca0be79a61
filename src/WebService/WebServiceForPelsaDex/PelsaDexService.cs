/*
 * Registers an outpatient referral from an XML request and answers with a small XML reply.
 * ReferralToTriage reads fields under /data, resolves the operator's account to fill the shared
 * hisDataObj, and loads the original register record. It then writes a new register row and a
 * referral record linking old and new through one Transfer object, committing only when both
 * succeed. Any exception rolls that Transfer back and returns FlagSuc 0 with the message. The
 * private helpers read nodes and build the reply.
 */
using System;
using System.Linq;
using System.Web;
using System.ServiceModel.Activation;
using System.Xml;
using System.Text;
namespace HISWebService.WebServiceForPelsaDex
{
    #region
    /// <summary>
    /// 医保接口
    /// </summary>
    public partial class PelsaDexBLL : ZYHISBLLComm.AbstractBLL
    {
        #region 返回转诊的挂号号码
        /// <summary>
        /// 返回转诊的挂号号码
        /// </summary>
        /// <returns></returns>
        public string ReferralToTriage(string BusiCode, string InValue)
        {

            // Reply flag: set to "1" only after both inserts succeed; the catch resets it to "0".
            string returnValue = "0";
            string errMsg = "";
            string details = "";

            ZYHISModel.RegisterInfo model = new ZYHISModel.RegisterInfo();
            ZYUtilTools.Transfer trans = new ZYUtilTools.Transfer();
            try
            {
                //参数
                decimal outpatID = -1;
                string DeptId = "";
                string DocSysId = "";
                string operatorID = "";

                decimal registerId = -1;
                decimal docRegisterId = -1;

                string reason = "";

                // Never changed, so the new register row always gets IsFirst false.
                bool vip = false;
                decimal invoId = 0;

                // Fixed at "0", so IsCharge on the new row is always false.
                string ChargeFlag = "0";


                #region 参数验证
                if (string.IsNullOrEmpty(InValue))
                {
                    throw new Exception("XML无参数！");
                }
                XmlDocument InValueXml = new XmlDocument();
                // Malformed XML makes LoadXml throw, which the catch below turns into a failure
                // reply.
                InValueXml.LoadXml(InValue);
                //业务流水号
                outpatID = Convert.ToDecimal(GetXmlNodeValue(InValueXml, "data", "OutPatId"));
                //转入科室代码
                DeptId = GetXmlNodeValue(InValueXml, "data", "DeptId").ToString();
                //操作员编号             
                operatorID = GetXmlNodeValue(InValueXml, "data", "OperatorId").ToString();
                //原挂号流水号 
                registerId = Convert.ToDecimal(GetXmlNodeValue(InValueXml, "data", "RegisterId").ToString());
                //原医生就诊记录ID
                if (GetXmlNode(InValueXml, "data", "DocRegisterId") != null && GetXmlNodeValue(InValueXml, "data", "DocRegisterId") != "")
                {
                    docRegisterId = Convert.ToDecimal(GetXmlNodeValue(InValueXml, "data", "DocRegisterId").ToString());
                }
                //医技医生编号
                if (GetXmlNode(InValueXml, "data", "DocSysId") != null && GetXmlNodeValue(InValueXml, "data", "DocSysId") != "")
                {
                    DocSysId = GetXmlNodeValue(InValueXml, "data", "DocSysId").ToString();
                }
                //转诊原因
                if (GetXmlNode(InValueXml, "data", "ReferralReason") != null && GetXmlNodeValue(InValueXml, "data", "ReferralReason") != "")
                {
                    reason = GetXmlNodeValue(InValueXml, "data", "ReferralReason").ToString();
                }
                #endregion

                #region 获取医院模型
                // hisDataObj is created lazily and reused, and GetSysUser builds its SystemUserBL
                // from it, so it must exist before the operator lookup.
                if (this.hisDataObj == null)
                {
                    this.hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                this.hisDataObj.UserSysId = operatorID;
                ZYHISModel.SystemUser operatorInfo = this.GetSysUser(operatorID);

                if (operatorInfo == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (operatorInfo.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                // Copied only after the operator has been found and checked as valid; the new
                // register row gets the same hospital.
                this.hisDataObj.HospitalId = operatorInfo.HospitalId;
                #endregion

                #region 前置设置
                ZYHISBLLMZYSZ.Register.PatRegisterBL patRegisterBL = new ZYHISBLLMZYSZ.Register.PatRegisterBL(trans, hisDataObj);
                ZYHISDAL.Out.IRegisterDAL registerDAL = GetDALInstance<ZYHISDAL.Out.IRegisterDAL>(trans);
                //获取现挂号记录信息
                ZYHISModel.RegisterInfo registerInfo = patRegisterBL.GetRegister(registerId);
                if (registerInfo == null)
                {
                    throw new Exception("未获取到可进行转科的挂号记录信息！");
                }
                #endregion


                #region 封装模型
                ZYHISDAL.ICreateSerial createSerialDal = base.GetDALInstance<ZYHISDAL.ICreateSerial>(trans);

                // The new row gets a fresh serial from "REGISTER_ID", not the original's id; this
                // value is returned to the caller on success.
                model.RegisterId = createSerialDal.GetNewSerial("REGISTER_ID"); //插入新挂号记录
                model.OutPatId = Convert.ToDecimal(outpatID);
                model.RegisterTime = hisDataObj.DateTimeNow;
                model.DeptId = DeptId;
                model.DocId = ""; 
                model.RegisterClassId = Convert.ToInt32(registerInfo.RegisterClassId);
                model.OperatorId = operatorInfo.UserSysId;
                model.OperatorDeptId = operatorInfo.DeptId;
                model.OutEmrClassId = 0;
                model.OutEmrCode = "";
                model.EmrCharge = 0;
                model.IsFirst = vip;
                model.InvoiceId = invoId;
                model.IsInvalid = false;
                model.RegisterTypeId = 1;
                model.HospitalId = operatorInfo.HospitalId;
                model.RegisterStatus = 0; //挂号记录的状态
                model.RegisterSource = 6;   //挂号记录的来源
                model.TallyTime = hisDataObj.DateTimeNow;
                model.IsCharge = ChargeFlag == "1";
                // This insert and AddReferralRecord both go through trans, so a later failure can
                // be rolled back together with this row.
                bool flag = registerDAL.InsertRegister(model);
                if (!flag)
                {
                    throw new Exception("写入挂号记录失败！");
                }

                //插入转诊记录
                ZYHISModel.OUT.ReferralRecord referralrecord = new ZYHISModel.OUT.ReferralRecord();
                referralrecord.OutPatId = outpatID;
                referralrecord.RegisterId = registerId;
                referralrecord.DocRegisterId = docRegisterId;
                // Links the referral to the register row created above; OutPatId, RegisterId and
                // DocRegisterId carry the request values.
                referralrecord.NewRegisterId = model.RegisterId;
                referralrecord.DeptId = DeptId;
                referralrecord.DocSysId = DocSysId;
                referralrecord.TriageDeptId = "";
                referralrecord.ReferralReason = reason;
                referralrecord.CreateTime = hisDataObj.DateTimeNow;
                referralrecord.OperatorId = operatorID;
                referralrecord.OperatorDeptId = operatorInfo.DeptId;
                flag = patRegisterBL.AddReferralRecord(referralrecord);

                if (!flag)
                {
                    throw new Exception("写入门诊转科记录失败！");
                }
                #endregion

                returnValue = "1";
               
            }
            catch (Exception ex)
            {
                returnValue = "0";
                errMsg = ex.Message;
                trans.LastOperationSuccess = false;
                trans.RollbackTran();
                return getReturnXmlStr(returnValue, details, errMsg);
            }

            //提交事务
            trans.ExecuteAll();

            // returnValue is always "1" at this point, so details is the new register id; for id
            // 1005 the reply is
            // <output><FlagSuc>1</FlagSuc><ReturnValue>1005</ReturnValue><ErrMsg></ErrMsg></output>.
            details = returnValue == "1" ? model.RegisterId.ToString() : "-1";
            return getReturnXmlStr(returnValue, details, errMsg);
        }
        #endregion

        #region xml相关
        /// <summary>
        /// 从输入的Xml串中查询节点
        /// </summary>
        /// <param name="xmlDoc">Xml串</param>
        /// <param name="rootName">根节点名称</param>
        /// <param name="nodeName">节点名称</param>
        /// <returns>节点值</returns>
        private string GetXmlNodeValue(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            string returnValue = "";
            // SelectSingleNode returns null when nothing matches, so reading InnerText throws for
            // a missing node; callers probe optional nodes with GetXmlNode first.
            returnValue = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName).InnerText;
            return returnValue;
        }

        /// <summary>
        /// 从输入的Xml串中查询节点
        /// </summary>
        /// <param name="xmlDoc">Xml串</param>
        /// <param name="rootName">根节点名称</param>
        /// <param name="nodeName">节点名称</param>
        /// <returns>节点</returns>
        private XmlNode GetXmlNode(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            XmlNode returnValue = null;
            try
            {
                // Only the first match under the given root is returned.
                returnValue = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName);
            }
            catch
            {
                // Exceptions from SelectSingleNode, such as an invalid path built from the names,
                // become a null result, the same as a missing node.
                returnValue = null;
            }
            return returnValue;
        }

        /// <summary>
        /// 输出
        /// </summary>
        /// <param name="FlagSuc"></param>
        /// <param name="ReturnValue"></param>
        /// <param name="ErrMsg"></param>
        /// <returns></returns>
        private string getReturnXmlStr(string FlagSuc, string ReturnValue, string ErrMsg)
        {
            StringBuilder strb = new StringBuilder();
            strb.Append("<output>");
            strb.Append("<FlagSuc>" + FlagSuc + "</FlagSuc>");
            strb.Append("<ReturnValue>" + ReturnValue + "</ReturnValue>");
            // Only ErrMsg is escaped, so characters like < or & in an exception message don't
            // break the reply; FlagSuc and ReturnValue are appended as is.
            strb.Append("<ErrMsg>" + System.Security.SecurityElement.Escape(ErrMsg) + "</ErrMsg>");
            strb.Append("</output>");
            return strb.ToString();
        }

        /// <summary>
        /// 输出
        /// </summary>
        /// <param name="FlagSuc"></param>
        /// <param name="ReturnValue"></param>
        /// <param name="ErrMsg"></param>
        /// <returns></returns>
        private string getReturnXmlStr(string FlagSuc, string ReturnValue, string ErrMsg, string Details)
        {
            StringBuilder strb = new StringBuilder();
            strb.Append("<output>");
            strb.Append("<FlagSuc>" + FlagSuc + "</FlagSuc>");
            strb.Append("<ReturnValue>" + ReturnValue + "</ReturnValue>");
            // Adds a Details element between ReturnValue and ErrMsg; ErrMsg is appended here
            // without escaping.
            strb.Append("<Details>" + Details + "</Details>");
            strb.Append("<ErrMsg>" + ErrMsg + "</ErrMsg>");
            strb.Append("</output>");
            return strb.ToString();
        }
        #endregion

        #region 系统账户
        /// <summary>
        /// 获取工作人员系统账号信息模型
        /// </summary>
        /// <param name="systemUserId">工作人员编码</param>
        /// <returns>工作人员系统账号信息模型</returns>
        public ZYHISModel.SystemUser GetSysUser(string systemUserId)
        {
            ZYHISBLLComm.SystemUserBL systemUserBL = new ZYHISBLLComm.SystemUserBL(hisDataObj);
            ZYHISModel.SystemUser operatorInfo = systemUserBL.GetSystemUserById(systemUserId);
            return operatorInfo;
        }
        #endregion
    }
    #endregion
}

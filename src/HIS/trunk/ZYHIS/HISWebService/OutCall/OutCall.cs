/*
 * Exposes four outpatient queue operations as string-in, XML-string-out methods: queueing a
 * patient, voiding a queue entry, calling a patient, and checking VIP status. Each one creates the
 * shared hisDataObj from LocDataBaseInfo.GetDataBaseNow() on first use. Some then fill its user,
 * department and hospital from the account returned by GetSysUser, and all hand it to a
 * FaceOutCall or FaceChargeComm object that does the work. Request XML is read from a root element
 * named data through GetXmlNode and GetXmlNodeValue. Exceptions are caught inside each of the four
 * methods and reported in ErrMsg, so callers get an output document instead of a thrown error.
 */
using System;
using System.Text;
using ZYUtilTools;
using System.ServiceModel;
using ZYHISBLLComm;
using ZYHISBLLMZJH;
using ZYHISModel;
using System.Xml;

namespace HISWebService.OutCall
{
    public class OutCall : AbstractBLL, IOutCall
    {
        public void DoWork()
        { }

        /// <summary>
        /// 门诊排队
        /// </summary>
        /// <param name="InValue">入参xml</param>
        /// <returns>
        /// Text
        /// 0成功
        /// 1失败
        /// </returns>
        #region 门诊排队

        public string PatCutInQueueForMz(string InValue)
        {
            // FlagSuc starts at "0", so an exception thrown before the queue result is read
            // reports failure.
            string FlagSuc = "0";
            string errMsg = "";
            string ReturnValue = "";
            string Details = "";

            // OutDocId is optional: if the node is absent, outDocId stays empty and that empty id
            // is used for the account lookup.
            string outDocId = "";
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(InValue);
                if (GetXmlNode(xmlDoc, "data", "OutDocId") != null)
                {
                    outDocId = GetXmlNodeValue(xmlDoc, "data", "OutDocId");
                }
                // hisDataObj lives on the instance and is created only when it is null; it must
                // exist before GetSysUser, which builds SystemUserBL from it.
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                // UserSysId, DeptId and HospitalId are written onto the shared hisDataObj before
                // FaceOutCall is constructed, so the queue operation runs under the caller's
                // account; these values stay set for later calls on this instance.
                hisDataObj.UserSysId = outDocId;
                SystemUser sysUser = GetSysUser(outDocId);
                if (sysUser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                // A voided account is rejected the same way as a missing one, and both messages
                // reach ErrMsg through the catch block.
                if (sysUser.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                hisDataObj.DeptId = sysUser.DeptId;
                hisDataObj.HospitalId = sysUser.HospitalId;
                FaceOutCall faceComm = new FaceOutCall(hisDataObj);
                string ret = "";
                // The whole request XML is passed on, and the result is split on '|': for example
                // "105|abc" gives ReturnValue "105" and ReturnValue2 "abc", while "-1|abc" keeps
                // FlagSuc at "0" and sets the queueing-failure message.
                ret = faceComm.PatCutInLineForMz(InValue);
                string queueId = ret.Split('|')[0].ToString();
                if (queueId == "-1")
                {
                    FlagSuc = "0";
                    errMsg = "患者排队失败!";
                }
                else
                {
                    FlagSuc = "1";
                }
                ReturnValue = queueId.ToString();
                // If the result has no '|', index 1 throws; the catch below then sets ReturnValue
                // and ReturnValue2 to "-1".
                Details = ret.Split('|')[1].ToString();
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                ReturnValue = "-1";
                Details = "-1";
            }
            // Uses the four-argument overload, so Details is sent in the ReturnValue2 element.
            return getReturnXmlStr(FlagSuc, ReturnValue, Details, errMsg);
        }
        #endregion

        public string ModifyMzQueueForInvalid(string InValue)
        {
            string FlagSuc = "0";
            string errMsg = "";
            string ReturnValue = "";
            decimal queueId = -1;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(InValue);
                // The ID node is required: a missing node makes GetXmlNodeValue throw, and
                // non-decimal text makes decimal.Parse throw; either way the catch leaves FlagSuc
                // "0" and puts the exception message in ErrMsg.
                queueId = decimal.Parse(GetXmlNodeValue(xmlDoc, "data", "ID"));
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                // No account lookup happens in this method, so FaceOutCall receives hisDataObj
                // without this method setting UserSysId, DeptId or HospitalId.
                FaceOutCall faceComm = new FaceOutCall(hisDataObj);
                bool op = faceComm.ModifyMzQueueForInvalid(queueId);
                if (op == false)
                {
                    FlagSuc = "0";
                    errMsg = "门诊队列作废失败!";
                }
                else
                {
                    FlagSuc = "1";
                }
            }
            catch (Exception e)
            {
                errMsg = e.Message;
            }
            // ReturnValue is never filled here, so the output always carries an empty ReturnValue
            // element.
            return getReturnXmlStr(FlagSuc, ReturnValue, errMsg);
        }


        #region 1.4   叫号 OutCallPlay

        /// <summary>
        /// 2.4.1  叫号 OutCallPlay
        /// </summary>
        /// <param name="RoomId">诊室ID</param>
        /// <param name="OutPatId">门诊病人唯一标志</param>
        /// <param name="RegisterId">挂号唯一标识</param>
        /// <param name="InValue">传入xml</param>
        /// <returns>
        ///  0成功
        /// 1失败
        /// </returns>
        public string OutCallPlay(string RoomId, string OutPatId, string RegisterId, string UserSysId, string InValue)
        {
            string FlagSuc = "0";
            string errMsg = "";
            string ReturnValue = "";
            bool op = true;
            try
            {
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = UserSysId;
                SystemUser sysUser = GetSysUser(UserSysId);
                if (sysUser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                // DeptId is copied before the voided-account check, so a rejected account still
                // leaves its department on the shared hisDataObj.
                hisDataObj.DeptId = sysUser.DeptId;
                if (sysUser.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                hisDataObj.HospitalId = sysUser.HospitalId;

                if (!String.IsNullOrEmpty(InValue))
                {
                   XmlDocument xmlDoc = new XmlDocument();
                   xmlDoc.LoadXml(InValue);
                  
                }
                FaceOutCall faceOutCall = new FaceOutCall(hisDataObj);

                // Room, patient and registration ids come from the parameters, not from InValue;
                // only a false result, not an exception, produces the call-failure message.
                op = faceOutCall.OutCallPlay(RoomId, OutPatId, RegisterId);
                if (op != true)
                {
                    FlagSuc = "0";
                    errMsg = "叫号失败!";
                }
                else
                {
                    FlagSuc = "1";
                }
            }
            catch (Exception fe)
            {
                errMsg = fe.Message;
            }
            return getReturnXmlStr(FlagSuc, ReturnValue, errMsg);
        }


        #endregion 
  
        #region 检查该病人是否是挂号vip病人


        /// <summary>
        /// 检查该病人是否是挂号vip病人
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string CheckOutPatIsVip(string BusiCode, string OutPatId, string InvoiceDetailId, string InValue)
        {
            string FlagSuc = "0";
            string errMsg = "";
            string ReturnValue = "";
            string outPatCode = "";
            try
            {

               if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
               // InValue may be null or empty; OutPatCode is read only when XML is present and
               // contains that node.
               if (!string.IsNullOrEmpty(InValue))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(InValue);
                    if (GetXmlNode(xmlDoc, "data", "OutPatCode") != null)
                    {
                        outPatCode = GetXmlNodeValue(xmlDoc, "data", "OutPatCode");
                    }
                }
                FaceChargeComm faceComm = new FaceChargeComm(hisDataObj);
                // The invoice detail id is passed first and the patient id second, the reverse of
                // this method's own parameter order.
                bool op = faceComm.CheckOutPatIsVip( InvoiceDetailId, OutPatId);
                if (op == false)
                {
                    ReturnValue = "0";
                }
                else
                {
                    ReturnValue = "1";
                }
                // FlagSuc "1" only means the check ran; the VIP answer is in ReturnValue, "1" for
                // VIP and "0" otherwise.
                FlagSuc = "1";
            }
            catch (Exception e)
            {
                FlagSuc = "0";
                errMsg = e.Message;
            }
            return getReturnXmlStr(FlagSuc, ReturnValue, errMsg);
        }
        #endregion
  
        #region 私有方法 

        /// <summary>
        /// Builds the path /root/node; SelectSingleNode returns null when nothing matches, so
        /// reading InnerText then throws NullReferenceException, which is why callers test optional
        /// nodes with GetXmlNode first.
        /// </summary>
        private string GetXmlNodeValue(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            string returnValue = "";
            returnValue = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName).InnerText;
            return returnValue;
        }

        /// <summary>
        /// Returns null both when no node matches and when SelectSingleNode throws on a path it
        /// cannot evaluate.
        /// </summary>
        private XmlNode GetXmlNode(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            XmlNode xmlNode = null;
            try
            {
                xmlNode = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName);
            }
            catch
            {
                xmlNode = null;
            }

            return xmlNode;
        }

        /// <summary>
        /// Values are concatenated as given, without XML escaping, into an output root with
        /// FlagSuc, ReturnValue and ErrMsg children.
        /// </summary>
        private string getReturnXmlStr(string FlagSuc, string ReturnValue, string ErrMsg)
        {
            StringBuilder xmlStr = new StringBuilder();
            xmlStr.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            xmlStr.Append("<output>");
            xmlStr.Append("<FlagSuc>" + FlagSuc + "</FlagSuc>");
            xmlStr.Append("<ReturnValue>" + ReturnValue + "</ReturnValue>");
            xmlStr.Append("<ErrMsg>" + ErrMsg + "</ErrMsg>");
            xmlStr.Append("</output>");
            return xmlStr.ToString();

        }

        /// <summary>
        /// Same envelope with an extra ReturnValue2 element placed between ReturnValue and ErrMsg.
        /// </summary>
        private string getReturnXmlStr(string FlagSuc, string ReturnValue, string ReturnValue2, string ErrMsg)
        {
            StringBuilder xmlStr = new StringBuilder();
            xmlStr.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            xmlStr.Append("<output>");
            xmlStr.Append("<FlagSuc>" + FlagSuc + "</FlagSuc>");
            xmlStr.Append("<ReturnValue>" + ReturnValue + "</ReturnValue>");
            xmlStr.Append("<ReturnValue2>" + ReturnValue2 + "</ReturnValue2>");
            xmlStr.Append("<ErrMsg>" + ErrMsg + "</ErrMsg>");
            xmlStr.Append("</output>");
            return xmlStr.ToString();
        }

        /// <summary>
        /// 获取工作人员系统账号信息
        /// </summary>
        /// <param name="systemUserId"></param>
        /// <returns></returns>
        public SystemUser GetSysUser(string systemUserId)
        {
            // Creates a new SystemUserBL bound to the current hisDataObj on every call, so
            // hisDataObj must already be set; the result is returned as is, and callers treat null
            // as a failed lookup.
            SystemUserBL sysUserBL = new SystemUserBL(hisDataObj);
            SystemUser sysUser = sysUserBL.GetSystemUserById(systemUserId);
            return sysUser;
        }

        #endregion

    }
}

/*
 * Looks up inpatient stay records from an XML request and returns them as XML. Both public queries
 * read a key and an optional PatInStatus from a data root. They call FacePatComm with the
 * hisDataObj inherited from AbstractBLL and turn each row of the first result table into a PatInfo
 * element. The PatInfo fragments are concatenated into ReturnValue and wrapped by getReturnXmlStr
 * with FlagSuc and ErrMsg. Success is decided at the end from errMsg alone: an empty message gives
 * FlagSuc "1" and anything else gives "0". Exceptions are caught, so the caller always gets a
 * reply.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using ZYHISBLLComm;
using ZYUtilTools;
using ZYHISModel;
using ZYHISBLLMZJH;
using System.Xml;
using ZYHISBLLZYGL;
using ZYHISBLLDRUG;


namespace HISWebService.PatSetting
{
    /// <summary>
    /// Has no state of its own; every query goes through hisDataObj, which this class reads but
    /// never creates or changes, so it must be prepared before these methods are called.
    /// </summary>
    public class PatSettingBLL : AbstractBLL
    {
        /// <summary>
        /// The root element here is named root, not output. ReturnValue is inserted without
        /// escaping so that the PatInfo fragments built by the queries become child elements, as in
        /// &lt;root&gt;&lt;FlagSuc&gt;1&lt;/FlagSuc&gt;&lt;ReturnValue&gt;&lt;PatInfo&gt;…&lt;/PatInfo&gt;&lt;/ReturnValue&gt;&lt;ErrMsg&gt;&lt;/ErrMsg&gt;&lt;/root&gt;.
        /// </summary>
        private string getReturnXmlStr(string FlagSuc, string ReturnValue, string ErrMsg)
        {
            StringBuilder xmlStr = new StringBuilder();
            xmlStr.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            xmlStr.Append("<root>");
            xmlStr.Append("<FlagSuc>" + FlagSuc + "</FlagSuc>");
            xmlStr.Append("<ReturnValue>" + ReturnValue + "</ReturnValue>");
            xmlStr.Append("<ErrMsg>" + ErrMsg + "</ErrMsg>");
            xmlStr.Append("</root>");
            return xmlStr.ToString();

        }

        /// <summary>
        /// Throws NullReferenceException when the path matches nothing, so a missing required node
        /// shows up as that exception's message in ErrMsg.
        /// </summary>
        private string GetXmlNodeValue(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            string returnValue = "";
            returnValue = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName).InnerText;
            return returnValue;
        }

        /// <summary>
        /// Used to test optional nodes; null means the node is absent or the path could not be
        /// evaluated.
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
        /// Writes no XML declaration, uses an output root and places Details between ReturnValue
        /// and ErrMsg; the parameters take ErrMsg before Details.
        /// </summary>
        private string getReturnXmlStr(string FlagSuc, string ReturnValue, string ErrMsg, string Details)
        {
            StringBuilder xmlStr = new StringBuilder();
            xmlStr.Append("<output>");
            xmlStr.Append("<FlagSuc>" + FlagSuc + "</FlagSuc>");
            xmlStr.Append("<ReturnValue>" + ReturnValue + "</ReturnValue>");
            xmlStr.Append("<Details>" + Details + "</Details>");
            xmlStr.Append("<ErrMsg>" + ErrMsg + "</ErrMsg>");
            xmlStr.Append("</output>");
            return xmlStr.ToString();

        }

        #region 通过住院病人唯一标识获取病人住院信息
        /// <summary>
        /// 通过住院病人唯一标识获取病人住院信息
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string InPatInfoQueryByPatInHosId(string InValue)
        {
            string FlagSuc = "0";
            string errMsg = "";
            string ReturnValue = "";
            // Collects PatInfo elements across all rows; it is read after the try block, so
            // anything appended before a failure is still returned.
            StringBuilder xmlStr = new StringBuilder();
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(InValue);
                // PatInHosId is required: a missing node throws inside GetXmlNodeValue, and an
                // empty one throws the explicit error below.
                string PatInHosId = GetXmlNodeValue(xmlDoc, "data", "PatInHosId");
                // PatInStatus falls back to "0" when the node is missing or empty; for example
                // <data><PatInHosId>7</PatInHosId></data> queries with status "0".
                string status = "0";
                if (GetXmlNode(xmlDoc, "data", "PatInStatus") != null)
                {
                    status = GetXmlNodeValue(xmlDoc, "data", "PatInStatus");
                }
                if (string.IsNullOrEmpty(status))
                {
                    status = "0";//默认传0
                }
                if (PatInHosId == "")
                {
                    throw new Exception("获取病人信息失败!");
                }
                FacePatComm faceComm = new FacePatComm(hisDataObj);
                DataSet ds = faceComm.InPatInfoQueryByPatInHosId(PatInHosId, status);

                // An empty result counts as an error, not as an empty list: errMsg is set here, so
                // the FlagSuc computed after the try becomes "0" and ReturnValue stays empty. If
                // the DataSet has no tables, Tables[0] throws and the catch turns that into
                // ErrMsg.
                if (ds == null || ds.Tables[0] == null || ds.Tables[0].Rows.Count == 0)
                {
                    FlagSuc = "0";
                    ReturnValue = "";
                    errMsg = "获取病人信息失败!";
                }
                else
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        xmlStr.Append("<PatInfo>");
                        // Every column named here must exist in the table or the indexer throws. A
                        // DBNull value gives an empty element, because DBNull.ToString() returns
                        // an empty string; the ?. does not change that case.
                        xmlStr.Append("<OutPatId>" + dr["OUT_PAT_ID"]?.ToString() + "</OutPatId>");
                        xmlStr.Append("<OutPatCode>" + dr["OUT_PAT_CODE"]?.ToString() + "</OutPatCode>");
                        // Only the name, address and diagnosis name go through
                        // SecurityElement.Escape, which turns <, >, &, " and ' into entities;
                        // every other column is written as it is.
                        xmlStr.Append("<InPatName>" + System.Security.SecurityElement.Escape(dr["IN_PAT_NAME"]?.ToString()) + "</InPatName>");
                        xmlStr.Append("<InPatId>" + dr["IN_PAT_ID"]?.ToString() + "</InPatId>");
                        xmlStr.Append("<PatInHosId>" + dr["PAT_IN_HOS_ID"]?.ToString() + "</PatInHosId>");
                        xmlStr.Append("<PatInHosCode>" + dr["PAT_IN_HOS_CODE"]?.ToString() + "</PatInHosCode>");
                        xmlStr.Append("<InputCode>" + dr["INPUT_CODE"]?.ToString() + "</InputCode>");
                        xmlStr.Append("<Telphone>" + dr["TELPHONE"]?.ToString() + "</Telphone>");
                        xmlStr.Append("<CreateTime>" + dr["CREATE_TIME"]?.ToString() + "</CreateTime>");
                        xmlStr.Append("<PatInBedStatus>" + dr["PAT_IN_BED_STATUS"]?.ToString() + "</PatInBedStatus>");
                        xmlStr.Append("<PatAgainInTimes>" + dr["PAT_AGAIN_IN_TIMES"]?.ToString() + "</PatAgainInTimes>");
                        xmlStr.Append("<HospitalId>" + dr["HOSPITAL_ID"]?.ToString() + "</HospitalId>");
                        xmlStr.Append("<HospitalName>" + dr["HOSPITAL_NAME"]?.ToString() + "</HospitalName>");
                        xmlStr.Append("<PatWardId>" + dr["PAT_WARD_ID"]?.ToString() + "</PatWardId>");
                        xmlStr.Append("<WardName>" + dr["WARD_NAME"]?.ToString() + "</WardName>");
                        xmlStr.Append("<BedId>" + dr["BED_ID"]?.ToString() + "</BedId>");
                        xmlStr.Append("<BedNo>" + dr["BED_NO"]?.ToString() + "</BedNo>");
                        xmlStr.Append("<RoomNo>" + dr["ROOM_NO"]?.ToString() + "</RoomNo>");
                        xmlStr.Append("<BedOrderNo>" + dr["BED_ORDER_NO"]?.ToString() + "</BedOrderNo>");
                        xmlStr.Append("<PatClinicId>" + dr["PAT_CLINIC_ID"]?.ToString() + "</PatClinicId>");
                        xmlStr.Append("<DeptCode>" + dr["DEPT_CODE"]?.ToString() + "</DeptCode>");
                        xmlStr.Append("<DeptName>" + dr["DEPT_NAME"]?.ToString() + "</DeptName>");
                        xmlStr.Append("<Sex>" + dr["SEX"]?.ToString() + "</Sex>");
                        xmlStr.Append("<SexName>" + dr["SEX_NAME"]?.ToString() + "</SexName>");
                        xmlStr.Append("<AddressId>" + dr["ADDRESS_ID"]?.ToString() + "</AddressId>");
                        xmlStr.Append("<AddressName>" + System.Security.SecurityElement.Escape(dr["ADDRESS_NAME"]?.ToString()) + "</AddressName>");
                        xmlStr.Append("<ChargeClassId>" + dr["CHARGE_CLASS_ID"]?.ToString() + "</ChargeClassId>");
                        xmlStr.Append("<ChargeClassName>" + dr["CHARGE_CLASS_NAME"]?.ToString() + "</ChargeClassName>");
                        xmlStr.Append("<PatMainDiagnoseId>" + dr["PAT_MAIN_DIAGNOSE_ID"]?.ToString() + "</PatMainDiagnoseId>");
                        xmlStr.Append("<DiagnosisCode>" + dr["DIAGNOSIS_CODE"]?.ToString() + "</DiagnosisCode>");
                        xmlStr.Append("<MainDiagName>" + System.Security.SecurityElement.Escape(dr["MAIN_DIAG_NAME"]?.ToString()) + "</MainDiagName>");
                        xmlStr.Append("<BirthDate>" + dr["BIRTHDATE"]?.ToString() + "</BirthDate>");
                        xmlStr.Append("<PatAge>" + dr["PAT_AGE"]?.ToString() + "</PatAge>");
                        xmlStr.Append("<PatInStatus>" + dr["PAT_IN_STATUS"]?.ToString() + "</PatInStatus>");
                        xmlStr.Append("<PatIDCard>" + dr["PAT_IDCARD"]?.ToString() + "</PatIDCard>");
                        xmlStr.Append("<PAT_IN_TIME>" + dr["PAT_IN_TIME"]?.ToString() + "</PAT_IN_TIME>");
                        // Unlike the other fields, this value is converted to int, so a DBNull or
                        // non-numeric value throws. That fails the whole call, leaving the rows
                        // already appended in ReturnValue with FlagSuc "0".
                        xmlStr.Append("<ClinicalPathWayStatus>" + Convert.ToInt32(dr["CLINICAL_PATHWAY_STATUS"]) + "</ClinicalPathWayStatus>");
                        xmlStr.Append("</PatInfo>");
                    }
                }

            }
            catch (Exception e)
            {
                errMsg = e.Message;
            }
            // Overrides any FlagSuc set above. An empty table sets errMsg and gives "0"; three
            // rows with no exception give "1" and three PatInfo elements.
            FlagSuc = errMsg == "" ? "1" : "0";
            ReturnValue = xmlStr.ToString();
            return getReturnXmlStr(FlagSuc, ReturnValue, errMsg);
        }
        #endregion

        #region 通过住院号获取病人住院信息
        /// <summary>
        /// 通过住院号获取病人住院信息
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string InPatInfoQueryByPatInHosCode(string InValue)
        {
            string FlagSuc = "0";
            string errMsg = "";
            string ReturnValue = "";
            StringBuilder xmlStr = new StringBuilder();
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(InValue);
                // Follows the same flow as the lookup by stay id, keyed by PatInHosCode; the code
                // is required and PatInStatus defaults to "0".
                string PatInHosCode = GetXmlNodeValue(xmlDoc, "data", "PatInHosCode");
                string status = "0";
                if (GetXmlNode(xmlDoc, "data", "PatInStatus") != null)
                {
                    status = GetXmlNodeValue(xmlDoc, "data", "PatInStatus");
                }
                if (string.IsNullOrEmpty(status))
                {
                    status = "0";//默认传0
                }
                if (PatInHosCode == "")
                {
                    throw new Exception("获取病人信息失败!");
                }
                // The empty check above tests the raw input; the query receives the converted
                // string produced here.
                PatInHosCode = StringHelper.GetStrJoinSingleQuotesFromStr(PatInHosCode, ',');//用‘’和‘，’把字符串和并到一起
                FacePatComm faceComm = new FacePatComm(hisDataObj);
                DataSet ds = faceComm.InPatInfoQueryByPatInHosCode(PatInHosCode, status);

                // Empty or missing results are reported the same way as in the stay-id lookup.
                if (ds == null || ds.Tables[0] == null || ds.Tables[0].Rows.Count == 0)
                {
                    FlagSuc = "0";
                    ReturnValue = "";
                    errMsg = "获取病人信息失败!";
                }
                else
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        xmlStr.Append("<PatInfo>");
                        // Element names here copy the column names (OUT_PAT_ID, IN_PAT_NAME and so
                        // on), unlike the camel-case names in InPatInfoQueryByPatInHosId.
                        // PatIDCard, PAT_IN_TIME and ClinicalPathWayStatus match across both
                        // queries, so consumers must expect different tags from the two methods.
                        xmlStr.Append("<OUT_PAT_ID>" + dr["OUT_PAT_ID"]?.ToString() + "</OUT_PAT_ID>");
                        xmlStr.Append("<OUT_PAT_CODE>" + dr["OUT_PAT_CODE"]?.ToString() + "</OUT_PAT_CODE>");
                        // Name, address and diagnosis name are escaped as in the other query; the
                        // rest are written unescaped.
                        xmlStr.Append("<IN_PAT_NAME>" + System.Security.SecurityElement.Escape(dr["IN_PAT_NAME"]?.ToString()) + "</IN_PAT_NAME>");
                        xmlStr.Append("<IN_PAT_ID>" + dr["IN_PAT_ID"]?.ToString() + "</IN_PAT_ID>");
                        xmlStr.Append("<PAT_IN_HOS_ID>" + dr["PAT_IN_HOS_ID"]?.ToString() + "</PAT_IN_HOS_ID>");
                        xmlStr.Append("<PAT_IN_HOS_CODE>" + dr["PAT_IN_HOS_CODE"]?.ToString() + "</PAT_IN_HOS_CODE>");
                        xmlStr.Append("<INPUT_CODE>" + dr["INPUT_CODE"]?.ToString() + "</INPUT_CODE>");
                        xmlStr.Append("<TELPHONE>" + dr["TELPHONE"]?.ToString() + "</TELPHONE>");
                        xmlStr.Append("<CREATE_TIME>" + dr["CREATE_TIME"]?.ToString() + "</CREATE_TIME>");
                        xmlStr.Append("<PAT_IN_BED_STATUS>" + dr["PAT_IN_BED_STATUS"]?.ToString() + "</PAT_IN_BED_STATUS>");
                        xmlStr.Append("<PAT_AGAIN_IN_TIMES>" + dr["PAT_AGAIN_IN_TIMES"]?.ToString() + "</PAT_AGAIN_IN_TIMES>");
                        xmlStr.Append("<HOSPITAL_ID>" + dr["HOSPITAL_ID"]?.ToString() + "</HOSPITAL_ID>");
                        xmlStr.Append("<HOSPITAL_NAME>" + dr["HOSPITAL_NAME"]?.ToString() + "</HOSPITAL_NAME>");
                        xmlStr.Append("<PAT_WARD_ID>" + dr["PAT_WARD_ID"]?.ToString() + "</PAT_WARD_ID>");
                        xmlStr.Append("<WARD_NAME>" + dr["WARD_NAME"]?.ToString() + "</WARD_NAME>");
                        xmlStr.Append("<BED_ID>" + dr["BED_ID"]?.ToString() + "</BED_ID>");
                        xmlStr.Append("<BED_NO>" + dr["BED_NO"]?.ToString() + "</BED_NO>");
                        xmlStr.Append("<ROOM_NO>" + dr["ROOM_NO"]?.ToString() + "</ROOM_NO>");
                        xmlStr.Append("<BED_ORDER_NO>" + dr["BED_ORDER_NO"]?.ToString() + "</BED_ORDER_NO>");
                        xmlStr.Append("<PAT_CLINIC_ID>" + dr["PAT_CLINIC_ID"]?.ToString() + "</PAT_CLINIC_ID>");
                        xmlStr.Append("<DEPT_CODE>" + dr["DEPT_CODE"]?.ToString() + "</DEPT_CODE>");
                        xmlStr.Append("<DEPT_NAME>" + dr["DEPT_NAME"]?.ToString() + "</DEPT_NAME>");
                        xmlStr.Append("<SEX>" + dr["SEX"]?.ToString() + "</SEX>");
                        xmlStr.Append("<SEX_NAME>" + dr["SEX_NAME"]?.ToString() + "</SEX_NAME>");
                        xmlStr.Append("<ADDRESS_ID>" + dr["ADDRESS_ID"]?.ToString() + "</ADDRESS_ID>");
                        xmlStr.Append("<ADDRESS_NAME>" + System.Security.SecurityElement.Escape(dr["ADDRESS_NAME"]?.ToString()) + "</ADDRESS_NAME>");
                        xmlStr.Append("<CHARGE_CLASS_ID>" + dr["CHARGE_CLASS_ID"]?.ToString() + "</CHARGE_CLASS_ID>");
                        xmlStr.Append("<CHARGE_CLASS_NAME>" + dr["CHARGE_CLASS_NAME"]?.ToString() + "</CHARGE_CLASS_NAME>");
                        xmlStr.Append("<PAT_MAIN_DIAGNOSE_ID>" + dr["PAT_MAIN_DIAGNOSE_ID"]?.ToString() + "</PAT_MAIN_DIAGNOSE_ID>");
                        xmlStr.Append("<DIAGNOSIS_CODE>" + dr["DIAGNOSIS_CODE"]?.ToString() + "</DIAGNOSIS_CODE>");
                        xmlStr.Append("<MAIN_DIAG_NAME>" + System.Security.SecurityElement.Escape(dr["MAIN_DIAG_NAME"]?.ToString()) + "</MAIN_DIAG_NAME>");
                        xmlStr.Append("<BIRTHDATE>" + dr["BIRTHDATE"]?.ToString() + "</BIRTHDATE>");
                        xmlStr.Append("<PAT_AGE>" + dr["PAT_AGE"]?.ToString() + "</PAT_AGE>");
                        xmlStr.Append("<PAT_IN_STATUS>" + dr["PAT_IN_STATUS"]?.ToString() + "</PAT_IN_STATUS>");
                        xmlStr.Append("<PatIDCard>" + dr["PAT_IDCARD"]?.ToString() + "</PatIDCard>");
                        xmlStr.Append("<PAT_IN_TIME>" + dr["PAT_IN_TIME"]?.ToString() + "</PAT_IN_TIME>");
                        // Converted to int as in the other query, so a DBNull here fails the call
                        // after earlier rows have already been appended.
                        xmlStr.Append("<ClinicalPathWayStatus>" + Convert.ToInt32(dr["CLINICAL_PATHWAY_STATUS"]) + "</ClinicalPathWayStatus>");
                        xmlStr.Append("</PatInfo>");
                    }
                }

            }
            catch (Exception e)
            {
                errMsg = e.Message;
            }
            // Same rule as the other query: FlagSuc depends only on whether errMsg is empty.
            FlagSuc = errMsg == "" ? "1" : "0";
            ReturnValue = xmlStr.ToString();
            return getReturnXmlStr(FlagSuc, ReturnValue, errMsg);
        }
        #endregion
    }
}

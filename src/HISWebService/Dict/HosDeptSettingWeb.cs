/*
 * Returns department records as XML for a query given as an XML string with root element root.
 * GetDept reads inputCode, deptClassIds and hospitalId through GetXmlNodeValue and passes them to
 * the department DAL obtained from the AbstractBLL base. It then writes IsSuccess and ErrMsg, plus
 * one DeptInfo element per row inside Dept. A null DataSet and an empty first table are reported
 * with different messages. Nothing is kept between calls.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.Web.Services;
using ZYHISBLLComm;
using System.Data;
using ZYHISDAL.COMM;
using System.Xml;

namespace HISWebService.Dict
{
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "", Namespace = "")]
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class DeptSetting : AbstractBLL, IDeptSetting
    {
        #region IHosWebServices 成员

        public void DoWork()
        {
            
        }

        /// <summary>
        /// 科室信息获取
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string GetDept(string inValue)
        {

            #region 入参解析

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(inValue);
            // All three elements are required: GetXmlNodeValue reads InnerText straight off
            // SelectSingleNode, which throws when the element is missing, and this method catches
            // nothing.
            string inputCode = GetXmlNodeValue(xmlDoc, "root", "inputCode");
            string deptClassIds = GetXmlNodeValue(xmlDoc, "root", "deptClassIds");
            string hospitalId = GetXmlNodeValue(xmlDoc, "root", "hospitalId");

            #endregion

            IDepartmentDAL deptDAL = GetDALInstance<IDepartmentDAL>();
            DataSet ds = deptDAL.SelectDeptMainForWebService(inputCode, deptClassIds, hospitalId);

            System.Text.StringBuilder strXmlBuilder = new System.Text.StringBuilder();
            strXmlBuilder.Append(@"<?xml version=""1.0"" encoding=""utf-8"" standalone=""yes"" ?><root>");

            // null gives 数据异常 and zero rows gives 无科室数据, both with IsSuccess 0 and no Dept
            // element, so callers can tell a failed query from an empty one.
            if (ds == null)
            {
                strXmlBuilder.Append(@"<IsSuccess>0</IsSuccess>");
                strXmlBuilder.Append(@"<ErrMsg>数据异常</ErrMsg>");
            }
            else if (ds.Tables[0].Rows.Count == 0)
            {
                strXmlBuilder.Append(@"<IsSuccess>0</IsSuccess>");
                strXmlBuilder.Append(@"<ErrMsg>无科室数据</ErrMsg>");
            }
            else
            {
                strXmlBuilder.Append(@"<IsSuccess>1</IsSuccess>");
                strXmlBuilder.Append(@"<ErrMsg></ErrMsg>");

                strXmlBuilder.Append("<Dept>");
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    strXmlBuilder.Append("<DeptInfo>");
                    // Each Append closes the previous tag and opens the next, so a field's closing
                    // tag sits in the following call. Keep that chaining intact when adding or
                    // moving fields. Values are written via ToString as they stand.
                    strXmlBuilder.Append("<DeptId>" + row["DEPT_ID"].ToString());
                    strXmlBuilder.Append("</DeptId><DeptCode>" + row["DEPT_CODE"].ToString());
                    strXmlBuilder.Append("</DeptCode><DeptName>" + row["DEPT_NAME"].ToString());
                    strXmlBuilder.Append("</DeptName><DeptAlias>" + row["DEPT_ALIAS"].ToString());
                    strXmlBuilder.Append("</DeptAlias><HospitalId>" + row["HOSPITAL_ID"].ToString());
                    strXmlBuilder.Append("</HospitalId><ParentDeptId>" + row["PARENT_DEPT_ID"].ToString());
                    strXmlBuilder.Append("</ParentDeptId><AccountDeptId>" + row["ACCOUNT_DEPT_ID"].ToString());
                    strXmlBuilder.Append("</AccountDeptId><InputCode>" + row["INPUT_CODE"].ToString());
                    strXmlBuilder.Append("</InputCode><InputAliasCode>" + row["INPUT_ALIAS_CODE"].ToString());
                    strXmlBuilder.Append("</InputAliasCode><FullCode>" + row["FULL_CODE"].ToString());
                    strXmlBuilder.Append("</FullCode><DeptAddress>" + row["DEPT_ADDRESS"].ToString());
                    strXmlBuilder.Append("</DeptAddress><FullAliasCode>" + row["FULL_ALIAS_CODE"].ToString());
                    strXmlBuilder.Append("</FullAliasCode><IsInvalid>" + row["FLAG_INVALID"].ToString());
                    // START_TIME and STOP_TIME are parsed back from text and formatted with the
                    // yyyy-MM-dd HH:mm:ss pattern on a 24-hour clock. A DBNull becomes an empty
                    // string, which Convert.ToDateTime rejects with an exception, so both columns
                    // need a value in every row.
                    strXmlBuilder.Append("</IsInvalid><StartTime>" + Convert.ToDateTime(row["START_TIME"].ToString()).ToString("yyyy-MM-dd HH:mm:ss"));
                    strXmlBuilder.Append("</StartTime><StopTime>" + Convert.ToDateTime(row["STOP_TIME"].ToString()).ToString("yyyy-MM-dd HH:mm:ss"));
                    strXmlBuilder.Append("</StopTime><DeptClassId>" + row["DEPT_CLASS_ID"].ToString());
                    strXmlBuilder.Append("</DeptClassId><OrderNo>" + row["ORDER_NO"].ToString());
                    strXmlBuilder.Append("</OrderNo><IsRegister>" + row["FLAG_REGISTER"].ToString());
                    strXmlBuilder.Append("</IsRegister>");
                    strXmlBuilder.Append("</DeptInfo>");
                }

                strXmlBuilder.Append("</Dept>");

            }

            strXmlBuilder.Append("</root>");

            return strXmlBuilder.ToString();
        }

        /// <summary>
        /// 获取xml节点值
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="rootName"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        private string GetXmlNodeValue(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            string rs = "";
            // Builds the XPath /rootName/nodeName, for example /root/hospitalId. A missing element
            // makes SelectSingleNode return null, and the InnerText read then throws
            // NullReferenceException.
            rs = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName).InnerText;
            return rs;
        }
        
        #endregion
    }
}

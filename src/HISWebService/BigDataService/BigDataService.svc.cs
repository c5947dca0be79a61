/*
 * Inserts, queries and soft-deletes rows of an order limit dictionary. Each method parses an XML
 * or comma-separated request and calls the IOrderLimitDictDAL obtained from ClassBuilder. It
 * answers with an XML string under root holding IsSuccess, ErrMsg and, for the query, ReturnValue.
 * The insert and invalidate paths give the DAL a Transfer, commit it with ExecuteAll only after
 * the DAL reports success, and roll it back in the catch block on any exception. The query path
 * builds its DAL without a Transfer, and GetXmlNodeValue reads each request field by absolute path
 * under root.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Xml;
using ZYUtilTools;
using ZYHISDAL;
using System.Data;
using ZYHISDAL.COMM;

namespace HISWebService.BigDataService
{
    /// <summary>
    /// 医院大数据服务
    /// </summary>
    public class BigDataService : IBigDataService
    {
        /// <summary>
        /// Has an empty body, so calling it does nothing.
        /// </summary>
        public void DoWork()
        {
        }

        /// <summary>
        /// 插入医嘱限制字典数据
        /// </summary>
        /// <param name="inValue">
        /// <root><orderProp>1</orderProp><drugIdOrOrderId>1</drugIdOrOrderId><limitType>1</limitType><limitItemId>1</limitItemId></root>
        /// orderProp: 医嘱属性 ：1药品 2医嘱
        /// drugIdOrOrderId: 药品记录ID 或 医嘱收费项明细表ITEM_ID
        /// limitType: 医嘱限制类型 ：1医生 2科室 3角色 4职称
        /// limitItemId: 医生系统ID 或 科室ID 或 角色ID 或 职称ID
        /// </param>
        /// <returns></returns>
        public string AddOrderLimitDict(string inValue)
        {
            // The reply is built as text, and the success and failure branches each close root
            // themselves so that either path returns a complete document.
            StringBuilder returnValue = new StringBuilder();
            // The DAL receives this Transfer, and the method commits or rolls it back. It is
            // created before the try block so the catch block can reach it.
            ZYUtilTools.Transfer transfer = new ZYUtilTools.Transfer();

            returnValue.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");            
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With XmlResolver set to null, LoadXml does not resolve external resources named
                // in the request.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(inValue); 
                // Every field is required. A missing element makes GetXmlNodeValue throw, and a
                // non-numeric value makes Convert throw; either one ends in the failure reply.
                int orderProp = Convert.ToInt32(GetXmlNodeValue(xmlDoc, "root", "orderProp"));
                decimal drugIdOrOrderId = Convert.ToDecimal(GetXmlNodeValue(xmlDoc, "root", "drugIdOrOrderId"));
                int limitType = Convert.ToInt32(GetXmlNodeValue(xmlDoc, "root", "limitType"));
                string limitItemId = GetXmlNodeValue(xmlDoc, "root", "limitItemId");

                IOrderLimitDictDAL orderLimitDictDAL = ClassBuilder.GetInstance().GetClass<IOrderLimitDictDAL>(transfer as ITransfer);
                ZYHISModel.COMM.OrderLimitDict orderLimitDictModel = new ZYHISModel.COMM.OrderLimitDict();
			    orderLimitDictModel.OrderProp = orderProp;
			    // Only the field that matches orderProp gets the id, and the other is set to -1.
			    // For example, orderProp 1 with id 57 gives DrugId 57 and OrderId -1, while any
			    // orderProp other than 1 or 2 leaves both at -1.
			    orderLimitDictModel.DrugId = ((orderProp == 1) ? drugIdOrOrderId : decimal.MinusOne);
			    orderLimitDictModel.OrderId = ((orderProp == 2) ? drugIdOrOrderId : decimal.MinusOne);
			    orderLimitDictModel.LimitType = limitType;
			    // limitType chooses which of four target fields holds limitItemId. String targets
			    // default to an empty string and integer targets to -1. For example, limitType 3
			    // with limitItemId 12 gives RoleId 12 and PostTitleId -1, and leaves DocSysId and
			    // DeptId empty. Convert.ToInt32 runs only for the chosen type.
			    orderLimitDictModel.DocSysId = ((limitType == 1) ? limitItemId : "");
			    orderLimitDictModel.DeptId = ((limitType == 2) ? limitItemId : "");
			    orderLimitDictModel.RoleId = ((limitType == 3) ? Convert.ToInt32(limitItemId) : -1);
			    orderLimitDictModel.PostTitleId = ((limitType == 4) ? Convert.ToInt32(limitItemId) : -1);
			    // New rows are stamped with the server's local time and start out valid.
			    orderLimitDictModel.CreateTime = DateTime.Now;
			    orderLimitDictModel.IsInvalid = false;
                // A false result is raised as an exception, so the single catch block handles both
                // the rollback and the error reply.
                bool isSuccessed = orderLimitDictDAL.InsertOrderLimitDict(orderLimitDictModel);
                if (!isSuccessed)
                {
                    throw new Exception("写入医嘱限制字典表失败！");
                }
                else
                {
                    // Commits the work carried by transfer. If this throws, the catch block rolls
                    // back and reports the error.
                    transfer.ExecuteAll();
                }

                returnValue.Append("<IsSuccess>1</IsSuccess>");
                returnValue.Append("<ErrMsg></ErrMsg>");
                returnValue.Append("</root>");
            }
            catch (Exception ex)
            {
                // Runs for failures in parsing, in the DAL call and in the commit alike.
                transfer.RollbackTran();
                returnValue.Append("<IsSuccess>0</IsSuccess>");
                // The exception message becomes the error text returned to the caller.
                returnValue.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
                returnValue.Append("</root>");
            }
            return returnValue.ToString();
        }

        /// <summary>
        /// 获取医嘱限制表
        /// </summary>
        /// <param name="inValue">查询条件xml
        /// <root><orderProp>1</orderProp><drugIdOrOrderId>1</drugIdOrOrderId><limitType>1</limitType><limitItemId>1</limitItemId><IsInvaild>0</IsInvaild></root>
        /// orderProp: 医嘱属性 ：1药品 2医嘱
        /// drugIdOrOrderId: 药品记录ID 或 医嘱收费项明细表ITEM_ID ( 为空查询条件drugIdOrOrderId忽略)
        /// limitType: 医嘱限制类型 ：1医生 2科室 3角色 4职称
        /// limitItemId: 医生系统ID 或 科室ID 或 角色ID 或 职称ID ( 为空查询条件limitItemId忽略)
        /// IsInvaild:伪删除标志</param>
        /// <returns></returns>
        public string GetOrderLimit(string inValue)
        {
            StringBuilder returnValue = new StringBuilder();
            StringBuilder rtnOrderLimitDictXml = new StringBuilder();
            returnValue.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(inValue);
                int orderProp = Convert.ToInt32(GetXmlNodeValue(xmlDoc, "root", "orderProp"));
                string drugIdOrOrderId = GetXmlNodeValue(xmlDoc, "root", "drugIdOrOrderId");
                // An empty drugIdOrOrderId becomes -1, which the method's documentation treats as
                // no filter on the id. The same substitution is made for limitItemId below.
                drugIdOrOrderId = (drugIdOrOrderId == "") ? "-1" : drugIdOrOrderId;
                decimal drugIdOrOrderIdD = Convert.ToDecimal(drugIdOrOrderId);
                int limitType = Convert.ToInt32(GetXmlNodeValue(xmlDoc, "root", "limitType"));
                string limitItemId = GetXmlNodeValue(xmlDoc, "root", "limitItemId");
                limitItemId = (limitItemId == "") ? "-1" : limitItemId;
                // IsInvaild goes to the query as its own argument, separate from the model's
                // IsInvalid, which this method always sets to false.
                int IsInvaild = Convert.ToInt32(GetXmlNodeValue(xmlDoc, "root", "IsInvaild"));

                // This path only reads, so the DAL is built without a Transfer and the catch block
                // has nothing to roll back.
                IOrderLimitDictDAL orderLimitDictDAL = ClassBuilder.GetInstance().GetClass<IOrderLimitDictDAL>();
                ZYHISModel.COMM.OrderLimitDict orderLimitDictModel = new ZYHISModel.COMM.OrderLimitDict();
			    orderLimitDictModel.OrderProp = orderProp;
			    orderLimitDictModel.DrugId = ((orderProp == 1) ? drugIdOrOrderIdD : decimal.MinusOne);
			    orderLimitDictModel.OrderId = ((orderProp == 2) ? drugIdOrOrderIdD : decimal.MinusOne);
			    orderLimitDictModel.LimitType = limitType;
			    orderLimitDictModel.DocSysId = ((limitType == 1) ? limitItemId : "");
			    orderLimitDictModel.DeptId = ((limitType == 2) ? limitItemId : "");
			    // Because an empty limitItemId was already replaced by -1, RoleId and PostTitleId
			    // also get -1 when their type is chosen, which matches the unset default.
			    orderLimitDictModel.RoleId = ((limitType == 3) ? Convert.ToInt32(limitItemId) : -1);
			    orderLimitDictModel.PostTitleId = ((limitType == 4) ? Convert.ToInt32(limitItemId) : -1);
			    orderLimitDictModel.IsInvalid = false;

                DataSet orderLimitDictDs = orderLimitDictDAL.SelectOrderLimitByModel(orderLimitDictModel, IsInvaild);               
                // A null DataSet or an empty first table still gives a successful reply, with an
                // empty ReturnValue.
                if (orderLimitDictDs != null && orderLimitDictDs.Tables[0] != null && orderLimitDictDs.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in orderLimitDictDs.Tables[0].Rows)
                    {
                        rtnOrderLimitDictXml.Append("<OrderLimitDict>");
                        rtnOrderLimitDictXml.Append("<AutoId>" + dr["AUTO_ID"].ToString() + "</AutoId>");
                        rtnOrderLimitDictXml.Append("<OrderProp>" + dr["ORDER_PROP"].ToString() + "</OrderProp>");
                        rtnOrderLimitDictXml.Append("<ItemId>" + dr["ITEM_ID"].ToString() + "</ItemId>");
                        // Name columns pass through SecurityElement.Escape so that characters such
                        // as & and < do not break the reply. Id and time columns are appended as
                        // they are.
                        rtnOrderLimitDictXml.Append("<ItemName>" + System.Security.SecurityElement.Escape(dr["ITEM_NAME"].ToString()) + "</ItemName>");
                        rtnOrderLimitDictXml.Append("<LimitType>" + dr["LIMIT_TYPE"].ToString() + " </LimitType>");
                        rtnOrderLimitDictXml.Append("<DocSysId>" + dr["DOC_SYS_ID"].ToString() + "</DocSysId>");
                        rtnOrderLimitDictXml.Append("<DocName>" + System.Security.SecurityElement.Escape(dr["DOC_NAME"].ToString()) + "</DocName>");
                        rtnOrderLimitDictXml.Append("<DeptId>" + dr["DEPT_ID"].ToString() + "</DeptId>");
                        rtnOrderLimitDictXml.Append("<DeptName>" + System.Security.SecurityElement.Escape(dr["DEPT_NAME"].ToString()) + "</DeptName>");
                        rtnOrderLimitDictXml.Append("<RoleId>" + dr["ROLE_ID"].ToString() + "</RoleId>");
                        rtnOrderLimitDictXml.Append("<RoleName>" + System.Security.SecurityElement.Escape(dr["ROLE_NAME"].ToString()) + "</RoleName>");
                        rtnOrderLimitDictXml.Append("<PostTitleId>" + dr["POST_TITLE_ID"].ToString() + "</PostTitleId>");
                        rtnOrderLimitDictXml.Append("<PostTitleName>" + System.Security.SecurityElement.Escape(dr["POST_TITLE_NAME"].ToString()) + "</PostTitleName>");
                        rtnOrderLimitDictXml.Append("<CreateTime>" + dr["CREATE_TIME"].ToString() + "</CreateTime>");
                        // FLAG_INVALID is converted to a boolean and written as 1 or 0.
                        rtnOrderLimitDictXml.Append("<FlagInvalid>" + ((Convert.ToBoolean(dr["FLAG_INVALID"])) ? "1" : "0") + "</FlagInvalid>");
                        rtnOrderLimitDictXml.Append("</OrderLimitDict>");
                    }
                }
                returnValue.Append("<IsSuccess>1</IsSuccess>");
                // Each row becomes one OrderLimitDict element inside ReturnValue.
                returnValue.Append("<ReturnValue>" + rtnOrderLimitDictXml.ToString() + "</ReturnValue>");
                returnValue.Append("<ErrMsg></ErrMsg>");
                returnValue.Append("</root>");
            }
            catch (Exception ex)
            {
                returnValue.Append("<IsSuccess>0</IsSuccess>");
                // The failure reply keeps an empty ReturnValue element, so it has the same shape
                // as a success reply.
                returnValue.Append("<ReturnValue></ReturnValue>");
                returnValue.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
                returnValue.Append("</root>");
            }
            return returnValue.ToString(); 
        }

        /// <summary>
        /// 修改医嘱限制字典表伪删除标志FLAG_INVALID
        /// </summary>
        /// <param name="autoIds">Auto_Id字段上面的多个值，半角逗号隔开</param>
        /// <returns></returns>
        public string ModifyOrderLimitInvalid(string autoIds)
        {
            StringBuilder returnValue = new StringBuilder();
            ZYUtilTools.Transfer transfer = new ZYUtilTools.Transfer();

            returnValue.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            try
            {
                IOrderLimitDictDAL orderLimitDictDAL = ClassBuilder.GetInstance().GetClass<IOrderLimitDictDAL>(transfer as ITransfer);
                // autoIds goes to the DAL as it arrives, and this method does not check its
                // format.
                bool isSuccessed = orderLimitDictDAL.UpdateOrderLimitInvalid(autoIds);
                if (!isSuccessed)
                {
                    throw new Exception("更新医嘱限制字典表失败！");
                }
                else
                {
                    // Follows the same order of commit, throw and rollback as AddOrderLimitDict.
                    transfer.ExecuteAll();
                }

                returnValue.Append("<IsSuccess>1</IsSuccess>");
                returnValue.Append("<ErrMsg></ErrMsg>");
                returnValue.Append("</root>");
            }
            catch (Exception ex)
            {
                transfer.RollbackTran();
                returnValue.Append("<IsSuccess>0</IsSuccess>");
                returnValue.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
                returnValue.Append("</root>");
            }
            return returnValue.ToString();
        }

        /// <summary>
        /// Selects /rootName/nodeName and returns the text of the first match. If the node is
        /// absent, SelectSingleNode yields null and reading InnerText throws, which the callers
        /// report as a failure.
        /// </summary>
        private string GetXmlNodeValue(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            string returnValue = "";
            returnValue = xmlDoc.SelectSingleNode("/"+rootName+"/"+nodeName).InnerText;
            return returnValue;
        }
    }
}

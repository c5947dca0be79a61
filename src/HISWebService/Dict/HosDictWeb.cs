/*
 * Answers order-usage and order-frequency dictionary lookups given as XML whose root element is
 * data. GetUsage and GetFrequencies share one shape. Each parses inputCode and an optional topNum
 * (default 50) with the two XPath helpers, calls DictBLL, and writes an XML declaration followed
 * by an output element holding FlagSuc, ErrMsg and one element per row inside ReturnValue. Parse
 * failures and BLL failures are caught separately and turned into FlagSuc 0 with the exception
 * message. The getReturnXmlStr overloads build the same output envelope from given strings.
 */
using System;
using System.Linq;
using System.Text;
using ZYHISBLLHSZ.Dict;
using System.Xml;
using System.Data;

namespace HISWebService.Dict
{
    public class Dict : IDict
    {
        #region IHosWebServices 成员
        public void DoWork()
        {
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
            // There is no try here: a missing element makes SelectSingleNode return null and
            // InnerText throw. For that reason, the callers shown use it for the required
            // inputCode or only after GetXmlNode has confirmed that topNum exists.
            rs = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName).InnerText;
            return rs;
        }

        /// <summary>
        /// 获取xml节点
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="rootName"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        private XmlNode GetXmlNode(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            XmlNode rs = null;
            // Unlike GetXmlNodeValue, a missing element yields null, and any exception from
            // SelectSingleNode, such as one from an invalid XPath built from the names, is also
            // turned into null. The result therefore works as an existence test.
            try
            {
                rs = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName);
            }
            catch
            {
                rs = null;
            }
            return rs;
        }
        /// <summary>
        /// 拼接返回数据
        /// </summary>
        /// <param name="ReturnValue"></param>
        /// <param name="FlagSuc"></param>
        /// <param name="ErrMsg"></param>
        /// <returns></returns>
        private string getReturnXmlStr(string FlagSuc, string ReturnValue, string ErrMsg)
        {
            // Values are concatenated as given, so ReturnValue can carry prebuilt XML. The element
            // order is FlagSuc, ReturnValue, ErrMsg, and no XML declaration is added.
            StringBuilder sb = new StringBuilder();
            sb.Append("<output>");
            sb.Append("<FlagSuc>" + FlagSuc + "</FlagSuc>");
            sb.Append("<ReturnValue>" + ReturnValue + "</ReturnValue>");
            sb.Append("<ErrMsg>" + ErrMsg + "</ErrMsg>");
            sb.Append("</output>");
            return sb.ToString();
        }
        /// <summary>
        /// 拼接返回数据
        /// </summary>
        /// <returns></returns>
        private string getReturnXmlStr(string FlagSuc, string ReturnValue, string ErrMsg, string Details)
        {
            // Builds the same envelope as the three-argument overload, with a Details element
            // placed between ReturnValue and ErrMsg.
            StringBuilder sb = new StringBuilder();
            sb.Append("<output>");
            sb.Append("<FlagSuc>" + FlagSuc + "</FlagSuc>");
            sb.Append("<ReturnValue>" + ReturnValue + "</ReturnValue>");
            sb.Append("<Details>" + Details + "</Details>");
            sb.Append("<ErrMsg>" + ErrMsg + "</ErrMsg>");
            sb.Append("</output>");
            return sb.ToString();
        }

        /// <summary>
        /// 获取医嘱用法
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string GetUsage(string InValue)
        {
            StringBuilder sb = new StringBuilder();
            // The declaration is written before either branch, so success and error replies alike
            // start with it.
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            string InputCode = "";
            // TopNum is kept as a string and handed to DictBLL unparsed. For example, a topNum
            // element containing 20 replaces it with "20", and an empty topNum element replaces it
            // with an empty string.
            string TopNum = "50";//查询最大数量
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.LoadXml(InValue);
                // inputCode is required: a missing element throws inside this try and lands in the
                // 入参解析错误 reply, as does malformed XML from LoadXml. topNum is optional, so
                // GetXmlNode checks for it first.
                InputCode = GetXmlNodeValue(xmlDoc, "data", "inputCode");
                if (GetXmlNode(xmlDoc, "data", "topNum") != null)
                {
                    TopNum = GetXmlNodeValue(xmlDoc, "data", "topNum").ToString();
                }
            }
            catch (Exception ex)
            {
                sb.Append("<output>");
                sb.Append("<FlagSuc>0</FlagSuc> ");
                sb.Append("<ErrMsg>失败，入参解析错误：" + ex.Message + "</ErrMsg>");
                sb.Append("<ReturnValue>");
                sb.Append("</ReturnValue>");
                sb.Append("</output>");
                return sb.ToString();
            }
            try
            {
                DictBLL dictBLL = new DictBLL();
                DataSet ds = dictBLL.GetUsages(InputCode, TopNum);

                sb.Append("<output>");
                sb.Append("<FlagSuc>1</FlagSuc> ");
                sb.Append("<ErrMsg>成功</ErrMsg>");
                sb.Append("<ReturnValue>");

                // A null DataSet, or one with no tables, still gives FlagSuc 1 with an empty
                // ReturnValue; only an exception gives FlagSuc 0. Row values go in via ToString,
                // so DBNull becomes an empty element.
                if (ds != null && ds.Tables.Count > 0)
                {
                    foreach (System.Data.DataRow dr in ds.Tables[0].Rows)
                    {
                        // Each element name maps to one column of the BLL result. A column absent
                        // from the table makes dr[...] throw ArgumentException, which the catch
                        // below reports as 接口内部错误.
                        sb.Append("<Usage>");
                        sb.Append("<UsageId>" + dr["USAGE_ID"].ToString() + "</UsageId>");
                        sb.Append("<UsageName>" + dr["USAGE_NAME"].ToString() + "</UsageName>");
                        sb.Append("<InputCode>" + dr["INPUT_CODE"].ToString() + "</InputCode>");
                        sb.Append("<FullCode>" + dr["FULL_CODE"].ToString() + "</FullCode>");
                        sb.Append("<OrderNo>" + dr["ORDER_NO"].ToString() + "</OrderNo>");
                        sb.Append("<OtherCode>" + dr["OTHER_CODE"].ToString() + "</OtherCode>");
                        sb.Append("<InUseRange>" + dr["IN_USE_RANGE"].ToString() + "</InUseRange>");
                        sb.Append("<UsageMemo>" + dr["USAGE_MEMO"].ToString() + "</UsageMemo>");
                        sb.Append("<FlagSpeedMemo>" + dr["FLAG_SPEED_MEMO"].ToString() + "</FlagSpeedMemo>");
                        sb.Append("<FlagInfusion>" + dr["FLAG_INFUSION"].ToString() + "</FlagInfusion>");
                        sb.Append("<FlagSpeedMemoMZ>" + dr["FLAG_SPEED_MEMO_MZ"].ToString() + "</FlagSpeedMemoMZ>");
                        sb.Append("</Usage>");
                    }

                }
                sb.Append("</ReturnValue>");
                sb.Append("</output>");
            }
            catch (Exception ex)
            {
                // Covers failures from constructing DictBLL, from the query itself, and from
                // reading rows.
                sb.Append("<output>");
                sb.Append("<FlagSuc>0</FlagSuc> ");
                sb.Append("<ErrMsg>失败，接口内部错误：" + ex.Message + "</ErrMsg>");
                sb.Append("<ReturnValue>");
                sb.Append("</ReturnValue>");
                sb.Append("</output>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// 获取医嘱频次
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string GetFrequencies(string InValue)
        {
            // Follows the same flow as GetUsage, with the same topNum default and error texts;
            // only the BLL call and the row fields differ.
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            string InputCode = "";
            string TopNum = "50"; //查询最大数量
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.LoadXml(InValue);
                InputCode = GetXmlNodeValue(xmlDoc, "data", "inputCode");
                if (GetXmlNode(xmlDoc, "data", "topNum") != null)
                {
                    TopNum = GetXmlNodeValue(xmlDoc, "data", "topNum").ToString();
                }
            }
            catch (Exception ex)
            {
                sb.Append("<output>");
                sb.Append("<FlagSuc>0</FlagSuc> ");
                sb.Append("<ErrMsg>失败，入参解析错误：" + ex.Message + "</ErrMsg>");
                sb.Append("<ReturnValue>");
                sb.Append("</ReturnValue>");
                sb.Append("</output>");
                return sb.ToString();
            }
            try
            {
                DictBLL dictBLL = new DictBLL();
                DataSet ds = dictBLL.GetFrequencies(InputCode, TopNum);

                sb.Append("<output>");
                sb.Append("<FlagSuc>1</FlagSuc> ");
                sb.Append("<ErrMsg>成功</ErrMsg>");
                sb.Append("<ReturnValue>");

                // As in GetUsage, an absent or tableless DataSet gives success with no Frequency
                // elements.
                if (ds != null && ds.Tables.Count > 0)
                {
                    foreach (System.Data.DataRow dr in ds.Tables[0].Rows)
                    {
                        sb.Append("<Frequency>");
                        sb.Append("<FrequencyId>" + dr["FREQUENCY_ID"].ToString() + "</FrequencyId>");
                        sb.Append("<FrequencyName>" + dr["FREQUENCY_NAME"].ToString() + "</FrequencyName>");
                        sb.Append("<InputCode>" + dr["INPUT_CODE"].ToString() + "</InputCode>");
                        sb.Append("<FullCode>" + dr["FULL_CODE"].ToString() + "</FullCode>");
                        sb.Append("<OrderNo>" + dr["ORDER_NO"].ToString() + "</OrderNo>");
                        sb.Append("<OtherCode>" + dr["OTHER_CODE"].ToString() + "</OtherCode>");
                        sb.Append("<CountEveryTime>" + dr["COUNT_EVERYTIME"].ToString() + "</CountEveryTime>");
                        sb.Append("<Memo>" + dr["MEMO"].ToString() + "</Memo>");
                        sb.Append("<FlagShow>" + dr["FLAG_SHOW"].ToString() + "</FlagShow>");
                        sb.Append("<ExecDays>" + dr["EXEC_DAYS"].ToString() + "</ExecDays>");
                        sb.Append("<FrequencyType>" + dr["FREQUENCY_TYPE"].ToString() + "</FrequencyType>");
                        sb.Append("<InUseRange>" + dr["IN_USE_RANGE"].ToString() + "</InUseRange>");
                        sb.Append("<InfusionTime>" + dr["INFUSION_TIME"].ToString() + "</InfusionTime>");
                        sb.Append("</Frequency>");
                    }

                }
                sb.Append("</ReturnValue>");
                sb.Append("</output>");
            }
            catch (Exception ex)
            {
                sb.Append("<output>");
                sb.Append("<FlagSuc>0</FlagSuc> ");
                sb.Append("<ErrMsg>失败，接口内部错误：" + ex.Message + "</ErrMsg>");
                sb.Append("<ReturnValue>");
                sb.Append("</ReturnValue>");
                sb.Append("</output>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// 获取执行单
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string GetOrders(string InValue)
        {
            StringBuilder sb = new StringBuilder();
            return sb.ToString();
        }
        #endregion //IHosWebServices 成员
    }
}

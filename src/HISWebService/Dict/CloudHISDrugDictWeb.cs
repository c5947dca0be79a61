/*
 * Serves drug dictionary and drug specification lookups to web callers, each taking an XML string
 * whose root element is root. Every public query method follows one path. It loads the XML, reads
 * and checks its parameters, fetches a DataSet from an IDrugDictCloudVsLocalDAL obtained through
 * ClassBuilder, fills null Boolean and DateTime cells via GiveDataTableDefaultValue, and
 * serializes the first table to JSON with Newtonsoft.Json. The JSON goes out as UTF-8 Base64
 * inside the item element with IsSuccess 1. Bad input and empty results return IsSuccess 0, an
 * ErrMess text and an empty item. The class keeps no state between calls.
 */
using System;
using System.Web;
using System.Xml;
using ZYHISDAL;
using ZYHISDAL.COMM;
using ZYHISDAL.DICT;
using System.Data;

namespace HISWebService.Dict
{
    public class CloudHISDrugDictWeb : ICloudHISDrugDictWeb
    {
        public void DoWork()
        {
        }

        /// <summary>
        /// 根据字典类别查询字典信息
        /// </summary>
        /// <param name="strXML"></param>
        /// <returns></returns>
        public string QueryDrugDictInfo(string strXML)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(strXML);

            // LoadXml throws on malformed text, and SelectSingleNode returns null for a missing
            // element, so reading InnerText throws. Both DrugDictTypeID and FlagInvalid must
            // therefore be present, and such failures produce an exception rather than an error
            // reply.
            string drugDictTypeID = xmlDoc.SelectSingleNode("/root/DrugDictTypeID").InnerText;
            string flagInvalid = xmlDoc.SelectSingleNode("/root/FlagInvalid").InnerText;

            bool boo = false;
            string strXmlResult = "";
            int iDrugDictTypeID = -1;
            int iFlagInvalid = -1;
            //1 代表 药品入院基本用药
            //2 代表 药品门诊基本用药
            //3 代表 药品基本药物
            //4 代表 药品市场价格
            //5 代表 药品入院医保
            //6 代表 药品门诊医保
            //7 代表 药品省市医保
            boo = Int32.TryParse(drugDictTypeID, out iDrugDictTypeID) && iDrugDictTypeID > 0 && iDrugDictTypeID < 8;
            // The two checks chain through boo with &&, so a failed type check skips parsing
            // FlagInvalid. The accepted ranges are type 1 to 7 and flag 0 to 2; for example, type
            // "8" or flag "3" yields the 入参不正确 reply.
            boo = boo && Int32.TryParse(flagInvalid, out iFlagInvalid) && iFlagInvalid >= 0 && iFlagInvalid <= 2;

            if (!boo)
            {
                strXmlResult = @"<?xml version=""1.0"" encoding=""UTF-8""?><root><IsSuccess>0</IsSuccess><ErrMess>入参不正确</ErrMess><item></item></root>";
                return strXmlResult;
            }

            IDrugDictCloudVsLocalDAL drugDictCloudVsLocalDAL = ClassBuilder.GetInstance().GetClass<IDrugDictCloudVsLocalDAL>();
            // The validated integers pass to the DAL unchanged, and the query there decides what
            // each FlagInvalid value selects.
            DataSet ds = drugDictCloudVsLocalDAL.SelectDrugDictInfo(iDrugDictTypeID, iFlagInvalid);

            // ds == null is tested first so the || short-circuits before Tables[0] is read. A null
            // DataSet and an empty first table both give 查询字典失败, so a success reply always carries
            // at least one row.
            if (ds == null || ds.Tables[0].Rows.Count == 0)
            {
                strXmlResult = @"<?xml version=""1.0"" encoding=""UTF-8""?><root><IsSuccess>0</IsSuccess><ErrMess>查询字典失败</ErrMess><item></item></root>";
                return strXmlResult;
            }

            DataTable table = ds.Tables[0];
            // This must run before serialization: it rewrites null cells in place, so the JSON
            // holds values rather than nulls in Boolean and DateTime columns.
            GiveDataTableDefaultValue(table);
            
            // Newtonsoft.Json writes a DataTable as an array of row objects keyed by column name,
            // so one row with ID 5 becomes [{"ID":5}]. Base64 of the UTF-8 bytes uses only
            // letters, digits, +, / and =, so it can sit inside item without XML escaping. The
            // caller Base64-decodes it and then parses the JSON.
            string serializeObject = Newtonsoft.Json.JsonConvert.SerializeObject(ds.Tables[0]);
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(serializeObject);
            string base64 = Convert.ToBase64String(bytes);
            strXmlResult = @"<?xml version=""1.0"" encoding=""UTF-8""?><root><IsSuccess>1</IsSuccess><ErrMess></ErrMess><item>" + base64 + @"</item></root>";
            
            return strXmlResult;
        }


        /// <summary>
        /// 根据药品剂型Id/药品类型Id/输入码 查询药品规格信息
        /// </summary>
        /// <param name="strXML"></param>
        /// <returns></returns>
        public string QueryDrugSpecInfo(string strXML)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(strXML);
           
            // All five elements must exist, since a missing one makes SelectSingleNode return null
            // and InnerText throw. An empty element is allowed and arrives as an empty string.
            string drugClassId = xmlDoc.SelectSingleNode("/root/DrugClassId").InnerText;
            string drugFormId = xmlDoc.SelectSingleNode("/root/DrugFormId").InnerText;
            string inputCode = xmlDoc.SelectSingleNode("/root/InputCode").InnerText;
            string topCount = xmlDoc.SelectSingleNode("/root/TopCount").InnerText;
            string shareDeptId = xmlDoc.SelectSingleNode("/root/ShareDeptId").InnerText;

            string strXmlResult = "";
            int iTopCount = -1;
            decimal dDrugFormId = -1;
            decimal dDrugClassId = -1;

            // The parse results are ignored, and TryParse writes 0 into the out variable on
            // failure. An empty or non-numeric DrugClassId, DrugFormId or TopCount therefore
            // reaches the DAL as 0, not the -1 set above; inputCode and shareDeptId go through
            // unchanged.
            Decimal.TryParse(drugClassId, out dDrugClassId);
            Decimal.TryParse(drugFormId, out dDrugFormId);
            Int32.TryParse(topCount, out iTopCount);

            IDrugDictCloudVsLocalDAL drugDictCloudVsLocalDAL = ClassBuilder.GetInstance().GetClass<IDrugDictCloudVsLocalDAL>();
            DataSet ds = drugDictCloudVsLocalDAL.SelectDrugSpecInfo(dDrugClassId, dDrugFormId, inputCode, iTopCount,shareDeptId);

            // No input is rejected before the query here; only an empty or null result produces
            // the 没有查询到药品规格 reply.
            if (ds == null || ds.Tables[0].Rows.Count == 0)
            {
                strXmlResult = @"<?xml version=""1.0"" encoding=""UTF-8""?><root><IsSuccess>0</IsSuccess><ErrMess>没有查询到药品规格</ErrMess><item></item></root>";
                return strXmlResult;
            }

            DataTable table = ds.Tables[0];
            GiveDataTableDefaultValue(table);

            string serializeObject = Newtonsoft.Json.JsonConvert.SerializeObject(ds.Tables[0]);
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(serializeObject);
            string base64 = Convert.ToBase64String(bytes);

            strXmlResult = @"<?xml version=""1.0"" encoding=""UTF-8""?><root><IsSuccess>1</IsSuccess><ErrMess></ErrMess><item>" + base64 + @"</item></root>";
            
            return strXmlResult;
        }

        /// <summary>
        /// 根据药品规格Id查询药品规格表的信息
        /// </summary>
        /// <param name="strXML"></param>
        /// <returns></returns>
        public String GetDrugSpecTableInfo(String strXML)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(strXML);
            string strXmlResult = "";

            string drugId = xmlDoc.SelectSingleNode("/root/DrugId").InnerText;
            
            decimal iDrugId = -1;
            // The id must both parse and be above zero; for example, "0", "-3" or "abc" get the
            // error reply without touching the DAL.
            if (Decimal.TryParse(drugId, out iDrugId) == false || iDrugId <= 0)
            {
                strXmlResult = @"<?xml version=""1.0"" encoding=""UTF-8""?><root><IsSuccess>0</IsSuccess><ErrMess>入参 DrugId 必须为正整数</ErrMess><item></item></root>";
                return strXmlResult;
            }

            IDrugDictCloudVsLocalDAL drugDictCloudVsLocalDAL = ClassBuilder.GetInstance().GetClass<IDrugDictCloudVsLocalDAL>();
            DataSet ds = drugDictCloudVsLocalDAL.SelectDrugSpecTableInfo(iDrugId);

            if (ds == null || ds.Tables[0].Rows.Count == 0)
            {
                strXmlResult = @"<?xml version=""1.0"" encoding=""UTF-8""?><root><IsSuccess>0</IsSuccess><ErrMess>查询药品规格失败</ErrMess><item></item></root>";
                return strXmlResult;
            }

            DataTable table = ds.Tables[0];
            GiveDataTableDefaultValue(table);
            
            string serializeObject = Newtonsoft.Json.JsonConvert.SerializeObject(ds.Tables[0]);
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(serializeObject);
            string base64 = Convert.ToBase64String(bytes);

            strXmlResult = @"<?xml version=""1.0"" encoding=""UTF-8""?><root><IsSuccess>1</IsSuccess><ErrMess></ErrMess><item>" + base64 + @"</item></root>";

            return strXmlResult;
        }

        /// <summary>
        /// 根据药品Id查询药品表的信息
        /// </summary>
        /// <param name="strXML"></param>
        /// <returns></returns>
        public String GetDrugTableInfo(String strXML)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(strXML);
            string strXmlResult = "";

            string drugId = xmlDoc.SelectSingleNode("/root/DrugId").InnerText;

            decimal iDrugId = -1;
            // This is the same check as in GetDrugSpecTableInfo; only the DAL call and the failure
            // texts differ.
            if (Decimal.TryParse(drugId, out iDrugId) == false || iDrugId <= 0)
            {
                strXmlResult = @"<?xml version=""1.0"" encoding=""UTF-8""?><root><IsSuccess>0</IsSuccess><ErrMess>入参DrugId必须为正整数</ErrMess><item></item></root>";
                return strXmlResult;
            }

            IDrugDictCloudVsLocalDAL drugDictCloudVsLocalDAL = ClassBuilder.GetInstance().GetClass<IDrugDictCloudVsLocalDAL>();
            DataSet ds = drugDictCloudVsLocalDAL.SelectDrugTableInfo(iDrugId);

            if (ds == null || ds.Tables[0].Rows.Count == 0)
            {
                strXmlResult = @"<?xml version=""1.0"" encoding=""UTF-8""?><root><IsSuccess>0</IsSuccess><ErrMess>查询药品信息失败</ErrMess><item></item></root>";
                return strXmlResult;
            }

            DataTable table = ds.Tables[0];
            GiveDataTableDefaultValue(table);
            
            string serializeObject = Newtonsoft.Json.JsonConvert.SerializeObject(ds.Tables[0]);
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(serializeObject);
            string base64 = Convert.ToBase64String(bytes);

            strXmlResult = @"<?xml version=""1.0"" encoding=""UTF-8""?><root><IsSuccess>1</IsSuccess><ErrMess></ErrMess><item>" + base64 + @"</item></root>";

            return strXmlResult;
        }


        /// <summary>
        /// 给该DataTable中的空值设置缺省值（该方法只处理bool datetime 两种类型，也可以处理其他类型（只需把下面的 if 改一下即可））
        /// 当该DataTable被json序列化后才能供Newtonsoft json解析
        /// </summary>
        /// <param name="table">处理数据集</param>
        private void GiveDataTableDefaultValue(DataTable table)
        {
            // Walks column by column, then row by row, writing back through the column name.
            // DBNull.ToString() is an empty string, so a DBNull cell becomes false in a Boolean
            // column and DateTime.Now in a DateTime column. Cells of every other type are left
            // unchanged. For example, a row with both kinds of null leaves holding false and the
            // local time of the call.
            for (int i = 0; i < table.Columns.Count; i++)
            {
                for (int j = 0; j < table.Rows.Count; j++)
                {
                    object columnValue = table.Rows[j][table.Columns[i].ColumnName];

                    if (table.Columns[i].DataType == typeof(Boolean) && string.IsNullOrEmpty(columnValue.ToString()))
                    {
                        table.Rows[j][table.Columns[i].ColumnName] = false;
                    }
                    if (table.Columns[i].DataType == typeof(DateTime) && string.IsNullOrEmpty(columnValue.ToString()))
                    {
                        table.Rows[j][table.Columns[i].ColumnName] = DateTime.Now;
                    }
                }
            }
        }

    }//end calss
}

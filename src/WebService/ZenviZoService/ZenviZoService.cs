/*
 * Web service that offers an empty heartbeat and a drug list export. MedicationSync calls
 * SelectDrugInfo with "2" and an empty second argument, turns each returned row into a drug
 * transfer model, and joins their XML inside one <Medications> element. Any failure gives "-1"
 * instead.
 */
using System;
using System.Linq;
using System.Web;
using System.ServiceModel.Activation;
using System.Xml;
using System.Data;
using System.Text;
using System.Net.NetworkInformation;
using ZYHISBLLComm;
using ZYUtilTools;
using ZYCommon;

namespace HISWebService.ZenviZoService
{
    /// <summary>
    /// 接口实现
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]//启用ASP.NET的兼容性,这样接口才能调用session以及httpapplication的一些方法
    public class ZenviZoService : AbstractBLL, IZenviZoService
    {
         
        /// <summary>
        /// 心跳
        /// </summary>
        public void DoWork()
        {

        }

        /// <summary>
        /// 获取药品基本信息同步=1可以用于一般用药,=2可以用于抗菌药品这里的药物信息是指西药信息
        /// </summary>
        /// <returns></returns>
        public string MedicationSync()
        {
            // Stays "-1" if anything in the try throws; any XML built so far is discarded.
            string Returnstr = "-1";
            try
            {
                //药房数据库
                ZYHISDAL.DICT.IDrugDAL drugDal = GetDALInstance<ZYHISDAL.DICT.IDrugDAL>();
                DataSet ds = drugDal.SelectDrugInfo("2", "");
                //封装传输模型
                ZYHISModel.DRUG.DrugInfoForWebService drugtransmodel = new ZYHISModel.DRUG.DrugInfoForWebService();
                StringBuilder strb = new StringBuilder();
                strb.Append("<Medications>");
                // An empty result gives "<Medications></Medications>".
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    drugtransmodel.DrugCode = row["DRUG_CODE"].ToString();
                    drugtransmodel.DrugName = row["DRUG_NAME"].ToString();
                    drugtransmodel.InputCode = row["INPUT_CODE"].ToString();
                    drugtransmodel.ProducAreaId = row["Manufacturer"].ToString();
                    drugtransmodel.ProducAreaName = row["ManufacturerName"].ToString();
                    drugtransmodel.DrugFormName = row["DRUG_FORM_NAME"].ToString();
                    drugtransmodel.PackageSpec = row["DRUG_SPEC"].ToString();
                    drugtransmodel.MeasureUnitName = row["MEASURE_UNIT_NAME"].ToString();
                    drugtransmodel.MaxMeasureUnitName = row["MAX_MEASURE_UNIT_NAME"].ToString();
                    // Keeps only the part before the first '.', so "10.00" becomes 10; non-numeric
                    // text throws and the whole call returns "-1".
                    drugtransmodel.AmountPerPackage = Convert.ToInt32(row["AMOUNT_PER_PACKAGE"].ToString().Split('.')[0]);
                    drugtransmodel.DrugShelfName = row["DRUG_SHELF_NAME"].ToString();
                    XmlDocument cardInfocgxml = drugtransmodel.ToXML();
                    strb.Append(cardInfocgxml.InnerXml.ToString());
                }
                strb.Append("</Medications>");
                Returnstr = strb.ToString();
            }
            catch (Exception)
            {
            }
            return Returnstr;
        }
    }
}

/*
 * Dispenses drugs for outpatients and returns the invoice ids to print prescriptions for. Both
 * public methods follow the same steps. They read the operator and workstation from the request
 * XML, look up the system user, and replace the inherited hisDataObj with a fresh context built
 * from that user. They then call FaceSendAndRefund and write the result back as an XML string. The
 * instance's hisDataObj is shared state: each call overwrites it before doing any business work.
 */
using System;
using System.Linq;
using System.Text;
using ZYHISBLLDRUG;
using ZYHISModel;
using System.Xml;
using ZYHISBLLComm;

namespace HISWebService.Drug
{
    public class SendDrugForOutPat : AbstractBLL, ISendDrugForOutPat
    {
        public void DoWork()
        {
        }

        /// <summary>
        /// 给门诊发药
        /// </summary>
        /// <param name="strSendParamXml"></param>
        /// <returns></returns>
        public string ExeSendDrugForOutPat(string strSendParamXml)
        {
            // The request must have a root element with UserSysId, OutPatId, InvoiceId and
            // WorkStationId children. If a node is missing, SelectSingleNode returns null and
            // reading InnerText throws.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(strSendParamXml);
            string userSysId = doc.SelectSingleNode("root/UserSysId").InnerText;
            string OutPatId = doc.SelectSingleNode("root/OutPatId").InnerText;//门诊号
            string InvoiceId = doc.SelectSingleNode("root/InvoiceId").InnerText;//单据号
            string WorkStationId = doc.SelectSingleNode("root/WorkStationId").InnerText; //工作站
            int intWorkStationId = -1;
            // int.TryParse sets its out value to 0 when parsing fails. A non-numeric WorkStationId
            // therefore becomes 0, not -1.
            int.TryParse(WorkStationId, out intWorkStationId);
            // The user lookup runs with the inherited hisDataObj before it is replaced. The new
            // context then takes its department, user and hospital from that user, so the pharmacy
            // used below is the operator's own department.
            SystemUserBL userBL = new SystemUserBL(hisDataObj);
            SystemUser user = userBL.GetSystemUserById(userSysId);
            hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            hisDataObj.DeptId = user.DeptId;
            hisDataObj.UserSysId = user.UserSysId;
            hisDataObj.HospitalId = user.HospitalId;
            hisDataObj.SystemUser = user;
            hisDataObj.WorkStationId = intWorkStationId;

            ParamSendDrugOutResult result;
            FaceSendAndRefund faceSendAndRefund = new FaceSendAndRefund(hisDataObj);
            // If both ids are empty or "0", automatic dispensing runs with three empty arguments.
            // Otherwise OutPatId wins over InvoiceId. For example, OutPatId "1023" with InvoiceId
            // "55" queries by outpatient number with QueryType 0, while OutPatId "0" with
            // InvoiceId "55" queries by invoice with QueryType 1.
            if ((OutPatId == "" || OutPatId == "0") && (InvoiceId == "" || InvoiceId == "0"))
            {
                result = faceSendAndRefund.SendDrugForOutPatAuto("", "", "");
            }
            else
            {
                ParamSendDrugOut paramSendDrugOut = new ParamSendDrugOut();
                paramSendDrugOut.PharmacyId = hisDataObj.DeptId;
                paramSendDrugOut.SenderId = hisDataObj.UserSysId;
                if (OutPatId != "" && OutPatId != "0")
                {
                    // Convert.ToDecimal throws FormatException on non-numeric text, so a malformed
                    // id aborts the call before dispensing.
                    decimal outPatId = Convert.ToDecimal(OutPatId);
                    paramSendDrugOut.OutPatId = outPatId;
                    paramSendDrugOut.QueryType = 0;
                }
                else if (InvoiceId != "" && InvoiceId != "0")
                {
                    decimal outPatId = Convert.ToDecimal(InvoiceId);
                    paramSendDrugOut.InvoiceId = outPatId;
                    paramSendDrugOut.QueryType = 1;
                }
                result = faceSendAndRefund.SendDrugForOutPat(paramSendDrugOut);
            }

            // The prescription type is looked up only when at least one invoice id came back.
            // Otherwise PrescriptionType is sent empty.
            string ids = result.GetInvoiceIds();
            string prescriptionType = "";
            if (ids != "")
                prescriptionType = faceSendAndRefund.GetPrescriptionTypeByInvoice(ids);
            
            StringBuilder str = new StringBuilder();
            str.Append("<root>");
            // bool.ToString writes "True" or "False", so the client must compare against those
            // strings.
            str.Append("<IsSucce>" + result.IsSucce.ToString() + "</IsSucce>");
            str.Append("<InvoiceIds>" + result.GetInvoiceIds() + "</InvoiceIds>");
            str.Append("<OutPharmacyIds>" + result.GetOutPharmacyIds() + "</OutPharmacyIds>");
            str.Append("<PrescriptionType>" + prescriptionType + "</PrescriptionType>");
            str.Append("<MessageRes>" + result.MessageRes + "</MessageRes>");
            str.Append("</root>");
            return str.ToString();
        }

        /// <summary>
        /// 获得要打印处方的单据ID列表
        /// </summary>
        /// <param name="strParamXml"></param>
        /// <returns></returns>
        public string GetInvoiceForPrintPrescription(string strParamXml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(strParamXml);
            string userSysId = doc.SelectSingleNode("root/UserSysId").InnerText;
            string WorkStationId = doc.SelectSingleNode("root/WorkStationId").InnerText; //工作站
            int intWorkStationId = -1;
            int.TryParse(WorkStationId, out intWorkStationId);
            // Uses the same user-context setup as ExeSendDrugForOutPat. The business call below
            // takes no arguments, so the invoice list depends only on the department, user and
            // workstation set here.
            SystemUserBL userBL = new SystemUserBL(hisDataObj);
            SystemUser user = userBL.GetSystemUserById(userSysId);
            hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            hisDataObj.DeptId = user.DeptId;
            hisDataObj.UserSysId = user.UserSysId;
            hisDataObj.HospitalId = user.HospitalId;
            hisDataObj.SystemUser = user;
            hisDataObj.WorkStationId = intWorkStationId;

            FaceSendAndRefund faceSendAndRefund = new FaceSendAndRefund(hisDataObj);
            string ids = faceSendAndRefund.GetInvoiceForPrintPrescription();
            string prescriptionType = "";
            if (ids != "")
                prescriptionType = faceSendAndRefund.GetPrescriptionTypeByInvoice(ids);
            StringBuilder str = new StringBuilder();
            str.Append("<root>");
            str.Append("<InvoiceIds>" + ids + "</InvoiceIds>");
            str.Append("<PrescriptionType>" + prescriptionType + "</PrescriptionType>");
            str.Append("</root>");
            return str.ToString();
        }
    }
}

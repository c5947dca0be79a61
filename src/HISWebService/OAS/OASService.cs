/*
 * Exposes surgery workflow operations as string-in, XML-string-out methods. CreateSurgeryInform
 * inserts a linked surgery request and surgery notice for an inpatient. The two status methods
 * find a request through its notice and rewrite its status. The bill lookup lists charge records
 * for a comma-separated set of order IDs. The write methods share one pattern: DAL instances are
 * bound to a per-call Transfer, which is committed at the end or rolled back in the catch block.
 * Responses are built by string concatenation inside a root element.
 */
using System;
using System.Data;
using System.Security;
using System.Text;
using System.Xml;
using ZYHISBLLComm;
using ZYHISDAL;
using ZYHISDAL.Charge;
using ZYHISDAL.DICT;
using ZYHISModel;
using ZYUtilTools;

namespace HISWebService.OAS
{
    /// <summary>
    /// Inherits GetDALInstance and the hisDataObj field from AbstractBLL. CreateSurgeryInform
    /// lazily creates hisDataObj and overwrites its doctor context, so that state persists on the
    /// instance between calls.
    /// </summary>
    public class OASService:AbstractBLL, IOASService
    {
        #region IOASService 成员
        /// <summary>
        /// 创建手术申请单与通知单
        /// </summary>
        /// <param name="inValue">入参，XML格式</param>
        /// <returns></returns>
        public string CreateSurgeryInform(string inValue)
        {
            // The header and opening root tag are written before the try block, so the success and
            // error paths both append to the same root, which is closed after the catch.
            StringBuilder returnsb = new StringBuilder();
            returnsb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            decimal patInHosId = -1;
            // Both DALs obtained with this Transfer share it, so the request insert and the notice
            // insert are committed together or rolled back together.
            Transfer transfer = new Transfer();
            InSurgeryReq surgeryReq = new InSurgeryReq();
            InSurgeryInform surgeryInfo = new InSurgeryInform();
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                // With a null resolver, LoadXml does not fetch external DTDs or entities
                // referenced by the input.
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(inValue);
                // SelectSingleNode returns null for a missing element, so reading InnerText
                // throws. The catch below then reports that exception's message. Every unguarded
                // /root lookup in this method is therefore a required element.
                patInHosId = Convert.ToDecimal(xmldoc.SelectSingleNode("/root/PatInHosId").InnerText);
                // Created only on the first call and then reused, so the doctor context set
                // further down is still present on later calls.
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                // Taken straight from the factory rather than through the Transfer, unlike the
                // DALs below.
                ICreateSerial creatSerialDal = ClassBuilder.GetInstance().Factory.GetDALInstance<ICreateSerial>();
                ZYHISBLLComm.InPatsBL inPatBLL = new ZYHISBLLComm.InPatsBL(hisDataObj);
                ZYHISBLLComm.ISystemUserBL userBLL = new ZYHISBLLComm.SystemUserBL(hisDataObj);
                IInSurgeryReqDAL surgeryReqDal = base.GetDALInstance<IInSurgeryReqDAL>(transfer);
                IInSurgeryInformDAL surInfoDal = base.GetDALInstance<IInSurgeryInformDAL>(transfer);
                DataSet patInfo = inPatBLL.GetPatInInfoViewByPatInHosId(patInHosId.ToString());
                // A null DataSet, no tables or no rows all end the call with the error path before
                // anything is written.
                if (patInfo == null || patInfo.Tables.Count == 0 || patInfo.Tables[0].Rows.Count == 0)
                {
                    throw new Exception("没有获取到对应的患者信息");
                }
                // The attending doctor ID from the patient row selects the user whose department,
                // hospital and identity become the session context.
                ZYHISModel.SystemUser docUser = userBLL.GetSystemUserById(patInfo.Tables[0].Rows[0]["PAT_IN_CHARGE_DOC_ID"].ToString());
                if (docUser != null)
                {
                    hisDataObj.DeptId = docUser.DeptId;
                    hisDataObj.HospitalId = docUser.HospitalId;
                    // The workstation is fixed at -1 because no client workstation takes part in
                    // this call.
                    hisDataObj.WorkStationId = -1;
                    hisDataObj.SystemUser = docUser;
                }
                else
                {
                    throw new Exception("患者未设置主治医生");
                }
                // Both IDs are drawn before either insert, so the notice can carry the request ID
                // as its link.
                decimal surgeryReqId = creatSerialDal.GetNewSerial("IN_SURGERY_REQ_ID");
                decimal surgeryInfoId = creatSerialDal.GetNewSerial("IN_SURGERY_INFORM_ID");
                surgeryReq.SurgeryReqId = surgeryReqId;
                surgeryReq.HospitalId = patInfo.Tables[0].Rows[0]["HOSPITAL_ID"].ToString();
                surgeryReq.InPatId = Convert.ToDecimal(patInfo.Tables[0].Rows[0]["IN_PAT_ID"]);
                surgeryReq.PatInHosId = Convert.ToDecimal(patInfo.Tables[0].Rows[0]["PAT_IN_HOS_ID"]);
                surgeryReq.CreateTime = hisDataObj.DateTimeNow;
                // NurseId and DocId both receive the attending doctor ID. NurseDeptId and
                // PatClinicId both receive PAT_CLINIC_ID.
                surgeryReq.NurseId = patInfo.Tables[0].Rows[0]["PAT_IN_CHARGE_DOC_ID"].ToString();
                surgeryReq.DocId = patInfo.Tables[0].Rows[0]["PAT_IN_CHARGE_DOC_ID"].ToString();
                surgeryReq.PatWardId = patInfo.Tables[0].Rows[0]["PAT_WARD_ID"].ToString();
                surgeryReq.PatClinicId = patInfo.Tables[0].Rows[0]["PAT_CLINIC_ID"].ToString();
                surgeryReq.NurseDeptId = patInfo.Tables[0].Rows[0]["PAT_CLINIC_ID"].ToString();
                surgeryReq.SurgeryId = Convert.ToDecimal(xmldoc.SelectSingleNode("/root/SurgeryId").InnerText);
                surgeryReq.SurDeptId = xmldoc.SelectSingleNode("/root/SurgeryDeptId").InnerText;
                // Convert.ToDateTime parses with the current culture, so the accepted date text
                // depends on the server's settings.
                surgeryReq.SurTime = Convert.ToDateTime(xmldoc.SelectSingleNode("/root/SurgeryTime").InnerText);
                surgeryReq.SurDocId = xmldoc.SelectSingleNode("/root/SurgeryDocId").InnerText;
                surgeryReq.AideDoc1 = xmldoc.SelectSingleNode("/root/SurgeryAideDoc1").InnerText;
                surgeryReq.AideDoc2 = xmldoc.SelectSingleNode("/root/SurgeryAideDoc2").InnerText;
                surgeryReq.AideDoc3 = xmldoc.SelectSingleNode("/root/SurgeryAideDoc3").InnerText;
                surgeryReq.AideDoc4 = xmldoc.SelectSingleNode("/root/SurgeryAideDoc4").InnerText;
                surgeryReq.ReqMemo = xmldoc.SelectSingleNode("/root/Memo").InnerText;
                // New requests always start with status 1 and source 6. The status methods later
                // overwrite the status with 3 or 4.
                surgeryReq.ReqStatus = 1;
                surgeryReq.ReqSource = 6;
                surgeryReq.AnesthesiaTypeId = Convert.ToInt32(xmldoc.SelectSingleNode("/root/AnesthesiaTypeId").InnerText);
                // This is the only guarded lookup. The relative path "root/..." from the document
                // node selects the same element as "/root/...". A missing element gives "", but
                // the notice reads the same element below without a guard, so the call still fails
                // when it is absent.
                surgeryReq.BefDig = xmldoc.SelectSingleNode("root/DiagBeforOption") == null ? "" : xmldoc.SelectSingleNode("root/DiagBeforOption").InnerText;

                // A false return becomes an exception, so the catch rolls back the Transfer
                // instead of going on to the notice.
                if (!surgeryReqDal.InsertInSurgeryReq(surgeryReq))
                {
                    throw new Exception("生成手术申请单失败");
                }
                surgeryInfo.SurgeryInformId = surgeryInfoId;
                // Links the notice to the request inserted above through the shared serial.
                surgeryInfo.SurgeryReqId = surgeryReqId;
                surgeryInfo.HospitalId = patInfo.Tables[0].Rows[0]["HOSPITAL_ID"].ToString();
                surgeryInfo.InPatId = Convert.ToDecimal(patInfo.Tables[0].Rows[0]["IN_PAT_ID"]);
                surgeryInfo.PatInHosId = Convert.ToDecimal(patInfo.Tables[0].Rows[0]["PAT_IN_HOS_ID"]);
                surgeryInfo.CreateTime = hisDataObj.DateTimeNow;
                surgeryInfo.SurTime = Convert.ToDateTime(xmldoc.SelectSingleNode("/root/SurgeryTime").InnerText);
                surgeryInfo.SurgeryBed = xmldoc.SelectSingleNode("/root/SurgeryBed").InnerText;
                surgeryInfo.SurgeryRoom = xmldoc.SelectSingleNode("/root/SurgeryRoom").InnerText;
                surgeryInfo.CircuitNurseId = xmldoc.SelectSingleNode("/root/CircuitNurseId").InnerText;
                surgeryInfo.ScrubNurseId = xmldoc.SelectSingleNode("/root/ScrubNurseId").InnerText;
                surgeryInfo.InstrumentNurseId = xmldoc.SelectSingleNode("/root/InstrumentNurseId").InnerText;
                surgeryInfo.AnesthetistDocId = xmldoc.SelectSingleNode("/root/AnesthetistDocId").InnerText;
                surgeryInfo.AnesthesiaTypeId = Convert.ToInt32(xmldoc.SelectSingleNode("/root/AnesthesiaTypeId").InnerText);
                surgeryInfo.Memo = xmldoc.SelectSingleNode("/root/Memo").InnerText;

                // The operator and operator department come from the patient's attending doctor
                // and clinic, not from the input XML.
                surgeryInfo.OperatorId = patInfo.Tables[0].Rows[0]["PAT_IN_CHARGE_DOC_ID"].ToString();
                surgeryInfo.OperatorDeptId = patInfo.Tables[0].Rows[0]["PAT_CLINIC_ID"].ToString();
                surgeryInfo.IsInvalid = false;
                surgeryInfo.SurgeryType = Convert.ToInt32(xmldoc.SelectSingleNode("/root/SurgeryType").InnerText);
                // int.Parse throws on an empty or non-numeric value, which ends the call through
                // the catch.
                int surclassId = int.Parse(xmldoc.SelectSingleNode("/root/SurgeryClassId").InnerText);
                ISurgeryClassDAL surclassDal = base.GetDALInstance<ISurgeryClassDAL>(transfer);
                // PushMoney is copied from the surgery class record at creation time, so later
                // changes to the class do not alter this notice.
                surgeryInfo.PushMoney = surclassDal.SelectSurgeryClassById(surclassId).PushMoney;
                surgeryInfo.SurgeryClassId = surclassId;
                // Only the exact text "1" gives true. Values such as "", "0" or "true" all give
                // false. The Infect and Separate flags follow the same rule.
                surgeryInfo.IsInMz = xmldoc.SelectSingleNode("/root/MzOrZy").InnerText == "1" ? true : false;
                surgeryInfo.DiagBeforOption = xmldoc.SelectSingleNode("/root/DiagBeforOption").InnerText;
                surgeryInfo.DiagAfterOption = xmldoc.SelectSingleNode("/root/DiagAfterOption").InnerText;
                surgeryInfo.CutType = xmldoc.SelectSingleNode("/root/CutType").InnerText;
                surgeryInfo.IsInfect = xmldoc.SelectSingleNode("/root/Infect").InnerText == "1" ? true : false;
                surgeryInfo.AideDoc1 = xmldoc.SelectSingleNode("/root/SurgeryAideDoc1").InnerText;
                surgeryInfo.AideDoc2 = xmldoc.SelectSingleNode("/root/SurgeryAideDoc2").InnerText;
                surgeryInfo.AideDoc3 = xmldoc.SelectSingleNode("/root/SurgeryAideDoc3").InnerText;
                surgeryInfo.AideDoc4 = xmldoc.SelectSingleNode("/root/SurgeryAideDoc4").InnerText;
                surgeryInfo.AnesthetistAideId = xmldoc.SelectSingleNode("/root/AnesthetistAideId").InnerText;
                surgeryInfo.ScrubNurseId2 = xmldoc.SelectSingleNode("/root/ScrubNurseId2").InnerText;
                surgeryInfo.CircuitNurseId2 = xmldoc.SelectSingleNode("/root/CircuitNurseId2").InnerText;
                surgeryInfo.CircuitNurseId3 = xmldoc.SelectSingleNode("/root/CircuitNurseId3").InnerText;
                
                // An empty TotalAmount becomes 0. For example, "" gives 0 and "12.5" gives 12.5. A
                // missing element still throws.
                surgeryInfo.TotalAmount = Convert.ToDecimal((xmldoc.SelectSingleNode("/root/TotalAmount").InnerText == "" ? "0" : xmldoc.SelectSingleNode("/root/TotalAmount").InnerText));
                surgeryInfo.SexName = patInfo.Tables[0].Rows[0]["SEX_NAME"].ToString();
                // DeptName receives the PAT_CLINIC_ID value from the patient row.
                surgeryInfo.DeptName = patInfo.Tables[0].Rows[0]["PAT_CLINIC_ID"].ToString();
                surgeryInfo.IsSeparate = xmldoc.SelectSingleNode("/root/Separate").InnerText == "1" ? true : false;
                surgeryInfo.Age = patInfo.Tables[0].Rows[0]["PAT_AGE"].ToString();
                surgeryInfo.IsInMzInHos = 1;
                surgeryInfo.AnesthesiaUnexpectedEventsId = xmldoc.SelectSingleNode("/root/AnesthesiaUnexpectedEventsId").InnerText;
                surgeryInfo.AnesthosiaUnexpectedEventsContent = xmldoc.SelectSingleNode("/root/AnesthosiaUnexpectedEventsContent").InnerText;
                // Convert.ToInt32 throws FormatException on an empty string, so this element must
                // hold an integer.
                surgeryInfo.AnesthosiaScaleAsaId = Convert.ToInt32(xmldoc.SelectSingleNode("/root/AnesthosiaScaleAsaId").InnerText);
                surgeryInfo.PreOptionName = xmldoc.SelectSingleNode("/root/OptionName").InnerText;
                if (!surInfoDal.InsertInSurgeryInform(surgeryInfo))
                {
                    throw new Exception("创建手术通知单失败");
                }
                // The success elements are appended only after ExecuteAll returns without
                // throwing. Any failure before this point, or inside it, takes the rollback path.
                transfer.ExecuteAll();
                returnsb.Append("<IsSuccess>1</IsSuccess>");
                // The generated notice ID is returned. It is the SurgeryInformId that the status
                // methods expect.
                returnsb.Append("<SurgeryInformId>" + surgeryInfoId.ToString() + "</SurgeryInformId>");
                returnsb.Append("<ErrMsg>" + "创建手术通知单成功" + "</ErrMsg>");
            }
            catch (Exception ex)
            {
                // On failure the ID is reported as -1, and ErrMsg carries the exception message.
                transfer.RollbackTran();
                returnsb.Append("<IsSuccess>0</IsSuccess>");
                returnsb.Append("<SurgeryInformId>-1</SurgeryInformId>");
                returnsb.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
            }
            returnsb.Append("</root>");
            return returnsb.ToString();
        }
        /// <summary>
        /// 改变手术申请的状态
        /// </summary>
        /// <param name="SurgeryInformId">手术通知ID</param>
        /// <param name="Status">目标状态码，3或4</param>
        /// <returns></returns>
        public string ChangeSurgeryStatus(string SurgeryInformId, string Status)
        {
            StringBuilder returnsb = new StringBuilder();
            returnsb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            Transfer transfer = new Transfer();
            InSurgeryReq surgeryReq = new InSurgeryReq();
            InSurgeryInform surgeryInfo = new InSurgeryInform();
            try
            {
                // Status is checked before any database access. Only the exact strings "3" and "4"
                // pass, so " 3" or "03" are rejected.
                if (Status != "3" && Status != "4")
                {
                    throw new Exception("入参Status不正确");
                }
                IInSurgeryInformDAL surInfoDal = base.GetDALInstance<IInSurgeryInformDAL>(transfer);
                IInSurgeryReqDAL surReqDal = base.GetDALInstance<IInSurgeryReqDAL>(transfer);
                // Convert.ToDecimal throws on non-numeric input. A SurgeryReqId of 0 on the
                // fetched notice is treated as "notice not found".
                decimal surgeryReqID = surInfoDal.SelectInSurgeryInformByInformId(Convert.ToDecimal(SurgeryInformId)).SurgeryReqId;
                if (surgeryReqID == 0)
                {
                    throw new Exception("没有查询到手术信息，请确定入参SurgeryInformId是否正确");
                }
                // The request is fetched through the Transfer-bound DAL, so the update below runs
                // inside the same transaction.
                InSurgeryReq surReq = surReqDal.SelectInSurgeryReqById(surgeryReqID);
                if (surReq == null)
                {
                    throw new Exception("获取对应的手术申请单信息失败");
                }
                // int.Parse cannot fail here because Status has already been limited to "3" or
                // "4".
                surReq.ReqStatus = int.Parse(Status);
                if (!surReqDal.UpdateInSurgeryReq(surReq))
                {
                    throw new Exception("修改手术信息失败");
                }
                // The commit happens only after a successful update. Any earlier exception goes to
                // the rollback in the catch.
                transfer.TryCommitTran();
                returnsb.Append("<IsSuccess>1</IsSuccess>");
                returnsb.Append("<ErrMsg>" + "修改手术状态成功" + "</ErrMsg>");
            }
            catch (Exception ex)
            {
                transfer.RollbackTran();
                returnsb.Append("<IsSuccess>0</IsSuccess>");
                returnsb.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
            }
            returnsb.Append("</root>");
            return returnsb.ToString();
        }
        /// <summary>
        /// 根据医嘱ID获取患者账目
        /// </summary>
        /// <param name="InOrderIds">多个以,隔开</param>
        /// <returns></returns>
        public string GetInBillRecordsByInOrderId(string InOrderIds)
        {
            StringBuilder returnsb = new StringBuilder();
            returnsb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            // Only the exact empty string is rejected. Input made only of commas passes this check
            // and is trimmed to "" below.
            if (InOrderIds == "")
            {
                returnsb.Append("<IsSuccess>0</IsSuccess>");
                returnsb.Append("<ErrMsg>入参错误</ErrMsg>");
                returnsb.Append("</root>");
                return returnsb.ToString();
            }
            // The DAL is obtained without a Transfer because this method only reads. There is no
            // try block, so exceptions reach the caller instead of becoming an IsSuccess element.
            IChargeDAL chargeDal = base.GetDALInstance<IChargeDAL>();
            // Trailing commas are trimmed before the query. For example, "12,13,," becomes
            // "12,13".
            DataSet ds = chargeDal.SelectInBillRecordByInOrderId(InOrderIds.TrimEnd(new char[] { ',' }));
            // When no rows are found, no IsSuccess element is written, and the response is just an
            // empty root.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                // Accumulates GET_AMOUNT across every returned row for the total written after the
                // list.
                decimal GetAmount = 0;
                returnsb.Append("<IsSuccess>1</IsSuccess>");
                // The wrapper element name InBillRecors is part of the response format that
                // callers parse.
                returnsb.Append("<InBillRecors>");
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // Each value is escaped with SecurityElement.Escape so that &, <, > and quotes
                    // in the data cannot break the XML. A DBNull column converts to an empty
                    // string.
                    returnsb.Append("<InBillRecord id=\"" + SecurityElement.Escape(dr["IN_BILL_ID"]?.ToString()) + "\">");
                    returnsb.Append("<InOrderId>" + SecurityElement.Escape(dr["IN_ORDER_ID"]?.ToString()) + "</InOrderId>");
                    returnsb.Append("<ChargePriceId>" + SecurityElement.Escape(dr["CHARGE_PRICE_ID"]?.ToString()) + "</ChargePriceId>");
                    returnsb.Append("<ChargePriceName>" + SecurityElement.Escape(dr["CHARGE_PRICE_NAME"]?.ToString()) + "</ChargePriceName>");
                    returnsb.Append("<Price>" + SecurityElement.Escape(dr["PRICE"]?.ToString()) + "</Price>");
                    returnsb.Append("<Quantity>" + SecurityElement.Escape(dr["QUANTITY"]?.ToString()) + "</Quantity>");
                    returnsb.Append("<Amount>" + SecurityElement.Escape(dr["AMOUNT"]?.ToString()) + "</Amount>");
                    returnsb.Append("<GetAmount>" + SecurityElement.Escape(dr["GET_AMOUNT"]?.ToString()) + "</GetAmount>");
                    returnsb.Append("<PreferAmount>" + SecurityElement.Escape(dr["PREFER_AMOUNT"]?.ToString()) + "</PreferAmount>");
                    returnsb.Append("</InBillRecord>");
                    // The total adds each row's GET_AMOUNT. For example, rows of 10.50 and 3 give
                    // 13.50.
                    GetAmount += Convert.ToDecimal(dr["GET_AMOUNT"]);
                }
                returnsb.Append("</InBillRecors>");
                // The total follows the closing list tag as a sibling Amount element directly
                // under root.
                returnsb.Append("<Amount>" + GetAmount.ToString("G0") + "</Amount>");
            }
            returnsb.Append("</root>");
            return returnsb.ToString();
        }
        /// <summary>
        /// 改变手术申请的状态(0323各方详情单确认)
        /// </summary>
        /// <param name="inValue">入参为XML格式</param>
        /// <returns></returns>
        public string ChangeSurgeryStatusWithOperator(string inValue)
        {
            StringBuilder returnsb = new StringBuilder();
            returnsb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            Transfer transfer = new Transfer();
            InSurgeryReq surgeryReq = new InSurgeryReq();
            InSurgeryInform surgeryInfo = new InSurgeryInform();
            int status = 0;
            decimal SurgeryInformId = -1;
            string OperatorId = "";
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(inValue);
                // All four elements are read before Status is validated, so a missing element
                // fails first with its own exception message.
                string Status = xmldoc.SelectSingleNode("/root/Status").InnerText;
                SurgeryInformId = Convert.ToDecimal(xmldoc.SelectSingleNode("/root/SurgeryInformId").InnerText);
                OperatorId = xmldoc.SelectSingleNode("/root/ChangeDocId").InnerText;
                // ChangeTime is required and is parsed with the current culture.
                DateTime OperatorTime = Convert.ToDateTime(xmldoc.SelectSingleNode("/root/ChangeTime").InnerText);

                // The external codes are mapped to the stored codes: "1" becomes 3 and "2" becomes
                // 4. Anything else throws, unlike ChangeSurgeryStatus, which takes 3 or 4
                // directly.
                switch (Status)
                {
                    case "1":
                        status = 3;
                        break;
                    case "2":
                        status = 4;
                        break;
                    default:
                        throw new Exception("入参Status不正确");
                }
                IInSurgeryInformDAL surInfoDal = base.GetDALInstance<IInSurgeryInformDAL>(transfer);
                IInSurgeryReqDAL surReqDal = base.GetDALInstance<IInSurgeryReqDAL>(transfer);
                // A SurgeryReqId of 0 is treated as "notice not found", as in ChangeSurgeryStatus.
                decimal surgeryReqID = surInfoDal.SelectInSurgeryInformByInformId(SurgeryInformId).SurgeryReqId;
                if (surgeryReqID == 0)
                {
                    throw new Exception("没有查询到手术信息，请确定入参SurgeryInformId是否正确");
                }
                InSurgeryReq surReq = surReqDal.SelectInSurgeryReqById(surgeryReqID);
                if (surReq == null)
                {
                    throw new Exception("获取对应的手术申请单信息失败");
                }
                surReq.ReqStatus = status;
                // Besides the status, the operator and time from the input are stored on the
                // request as SurEndDoc and SurEndTime.
                surReq.SurEndDoc = OperatorId;
                surReq.SurEndTime = OperatorTime;
                // A false return becomes an exception, so the Transfer is rolled back and no
                // commit is attempted.
                if (!surReqDal.UpdateInSurgeryReq(surReq))
                {
                    throw new Exception("修改手术信息失败");
                }
                // The commit is reached only after the update succeeds. A failure here is caught
                // and rolled back like the earlier steps.
                transfer.TryCommitTran();
                returnsb.Append("<IsSuccess>1</IsSuccess>");
                returnsb.Append("<ErrMsg>" + "修改手术状态成功" + "</ErrMsg>");
            }
            catch (Exception ex)
            {
                transfer.RollbackTran();
                returnsb.Append("<IsSuccess>0</IsSuccess>");
                returnsb.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
            }
            returnsb.Append("</root>");
            return returnsb.ToString();
        }
        #endregion
    }
}

/*
 * Serves the electronic medical record side of the hospital system through XML-string calls. Most
 * public methods read child nodes of a <data> root, then place or move an inpatient's bed, search
 * the diagnosis and surgery dictionaries, read or answer an order comment, or clear a register's
 * record mark. Writing methods share one Transfer among the business objects they build, call
 * ExecuteAll after the last step and RollbackTran in their catch. Bed, comment and register calls
 * answer through the <output> envelope from getReturnXmlStr. The drug, charge-order, usage and
 * frequency searches return JSON-style array text instead.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Data;
using ZYHISModel;
using ZYHISBLLComm;
using ZYHISDAL.DICT;
using ZYUtilTools;

namespace HISWebService.EMR
{
    /// <summary>
    /// Uses hisDataObj, transfer and GetDALInstance inherited from AbstractBLL. The bed and
    /// feedback methods create hisDataObj when it is null and overwrite its user, hospital and
    /// department on every call, so an instance carries the operator context of the last such call
    /// into later ones.
    /// </summary>
    public class EmrServiceBLL : AbstractBLL
    {
        /// <summary>
        /// 获取xml字符串中节点值
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="rootName"></param>
        /// <param name="nodeName"></param>
        /// <returns>xml字符串中节点值</returns>
        private string GetXmlNodeValue(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            string valueStr = "";
            // The path is absolute, so only direct children of the root match: rootName data with
            // nodeName BedId selects /data/BedId. A missing node makes SelectSingleNode return
            // null and InnerText then throws NullReferenceException. The callers' catch blocks
            // turn that into the ErrMsg text, so required fields need no separate presence check.
            valueStr = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName).InnerText;
            return valueStr;
        }

        /// <summary>
        /// 获取xml字符串中节点
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="rootName"></param>
        /// <param name="nodeName"></param>
        /// <returns>xml字符串中节点</returns>
        private XmlNode GetXmlNode(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            XmlNode xNode = null;
            try
            {
                // Callers use this as an existence test before reading optional fields, and a null
                // result keeps the preset default. The catch also maps an XPath error, such as one
                // caused by a name that is not a valid XPath step, to null instead of throwing.
                xNode = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName);
            }
            catch
            {
                xNode = null;
            }

            return xNode;
        }

        /// <summary>
        /// 返回xml字符串
        /// </summary>
        /// <param name="ReturnValue"></param>
        /// <param name="ErrMsg"></param>
        /// <returns></returns>
        private string getReturnXmlStr(string FlagSuc, string ReturnValue, string ErrMsg)
        {
            // 根节点之下的节点不能重名
            StringBuilder strXmlData = new StringBuilder();
            // Values are appended exactly as given, with no escaping. Markup passed in
            // ReturnValue, such as the diagnosis element list, therefore appears as child elements
            // of ReturnValue rather than as text. FlagSuc is 1 or 0 in every caller shown.
            strXmlData.Append("<output>");
            strXmlData.Append("<FlagSuc>" + FlagSuc + "</FlagSuc>");
            strXmlData.Append("<ReturnValue>" + ReturnValue + "</ReturnValue>");
            strXmlData.Append("<ErrMsg>" + ErrMsg + "</ErrMsg>");
            strXmlData.Append("</output>");
            return strXmlData.ToString(); // 将构造好的xmldata的内容转换成字符串
        }
        /// <summary>
        /// Same envelope as the three-argument overload, with a Details element placed between
        /// ReturnValue and ErrMsg.
        /// </summary>
        private string getReturnXmlStr(string FlagSuc, string ReturnValue, string ErrMsg, string Details)
        {
            // 根节点之下的节点不能重名
            System.Text.StringBuilder strXmlData = new System.Text.StringBuilder();
            strXmlData.Append("<output>");
            strXmlData.Append("<FlagSuc>" + FlagSuc + "</FlagSuc>");
            strXmlData.Append("<ReturnValue>" + ReturnValue + "</ReturnValue>");
            strXmlData.Append("<Details>" + Details + "</Details>");
            strXmlData.Append("<ErrMsg>" + ErrMsg + "</ErrMsg>");
            strXmlData.Append("</output>");
            return strXmlData.ToString(); // 将构造好的xmldata的内容转换成字符串
        }
        /// <summary>
        /// SystemUserBL is built on the current hisDataObj, so callers must create hisDataObj
        /// before calling. AnnBed, ChangeBed and SaveCommentFeedBack treat a null result or an
        /// IsInvalid account as a failure before doing any other work.
        /// </summary>
        public ZYHISModel.SystemUser GetSysUser(string systemUserId)
        {
            //获取操作员的信息
            SystemUserBL systemUserBL = new SystemUserBL(this.hisDataObj);
            ZYHISModel.SystemUser sysUser = systemUserBL.GetSystemUserById(systemUserId);
            return sysUser;
        }

        /// <summary>
        /// 为住院患者安排床位
        /// </summary>
        /// <param name="WardId"></param>
        /// <param name="PatInHosId"></param>
        /// <param name="UserSysId"></param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string AnnBed(string WardId, string PatInHosId, string UserSysId, string InValue)
        {
            // FlagSuc starts at 0 and is recomputed after the try from err alone, so this initial
            // value is never returned.
            string FlagSuc = "0";
            string err = "";
            string ReturnValue = "";
            // One Transfer is shared by FacePatComm, FaceWardsComm, InPatsBL and the fix-charge
            // and message objects built below. Their work is therefore finished together by
            // ExecuteAll or undone together by RollbackTran in the catch.
            ITransfer localTransfer = new Transfer();
            // Sentinels: -1 for the numeric values and empty strings for the ids mean not
            // supplied. Later steps test for exactly these values to choose defaults, so changing
            // a sentinel requires changing those tests as well.
            decimal patInHosId = -1;
            int nursingClass = -1;
            string patInChargeDocId = "";
            string inResidentId = "";
            string manageBedNurseId = "";
            string chiefDocId = "";
            int bedId = -1;
            int bedIdSource = -1;
            try
            {
                //初始化hisDataObj
                if (this.hisDataObj == null)
                {
                    //获取当前数据库信息
                    this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                // The operator id is set before GetSysUser so it travels with hisDataObj into
                // every business object built afterwards. Hospital, department and ward are filled
                // only after the account passes the null and IsInvalid checks.
                this.hisDataObj.UserSysId = UserSysId;
                //获取操作员的信息
                ZYHISModel.SystemUser sysUser = this.GetSysUser(this.hisDataObj.UserSysId);
                if (sysUser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (sysUser.IsInvalid == true)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                this.hisDataObj.HospitalId = sysUser.HospitalId;
                this.hisDataObj.DeptId = sysUser.DeptId;
                this.hisDataObj.WardId = WardId;
                XmlDocument xmlDoc = new XmlDocument();
                // Clearing XmlResolver before LoadXml makes the parser resolve no external
                // resources referenced by the input document.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(InValue);
                // BedId is mandatory: a missing node or non-numeric text throws here and the call
                // returns FlagSuc 0 with that message. The fields below are optional, and each is
                // read only when GetXmlNode finds its node.
                bedId = Convert.ToInt32(this.GetXmlNodeValue(xmlDoc, "data", "BedId"));
                if (this.GetXmlNode(xmlDoc, "data", "PatClinicId") != null)
                {
                    // The PatClinicId node fills chiefDocId. When it is non-empty, that value
                    // later replaces patInHospitalModel.PatClinicId before the patient model goes
                    // to InPatChangeBed.
                    chiefDocId = this.GetXmlNodeValue(xmlDoc, "data", "PatClinicId").ToString();
                }
                if (this.GetXmlNode(xmlDoc, "data", "PatInChargeDocId") != null)
                {
                    patInChargeDocId = this.GetXmlNodeValue(xmlDoc, "data", "PatInChargeDocId").ToString();
                }
                if (this.GetXmlNode(xmlDoc, "data", "ResidentId") != null)
                {
                    inResidentId = this.GetXmlNodeValue(xmlDoc, "data", "ResidentId").ToString();
                }
                if (this.GetXmlNode(xmlDoc, "data", "ManageBedNurseId") != null)
                {
                    manageBedNurseId = this.GetXmlNodeValue(xmlDoc, "data", "ManageBedNurseId").ToString();
                }
                if (this.GetXmlNode(xmlDoc, "data", "NursingClass") != null)
                {
                    // Convert.ToInt32 throws on empty or non-numeric text. An empty NursingClass
                    // element therefore fails the call instead of falling back to the default.
                    nursingClass = Convert.ToInt32(this.GetXmlNodeValue(xmlDoc, "data", "NursingClass").ToString());
                }
                // Default nursing class: the configured NursingClassId, or 2 when that setting is
                // empty. It applies only while nursingClass is still -1. Examples: no node and an
                // empty setting gives 2; a node with 3 keeps 3; a node with -1 falls back to the
                // default. The default is converted only when chosen.
                string defNursingClass = ConfigIn.GetConfigValueForValue("InHospitalDefaultPatInfoSetting", "NursingClassId");
                defNursingClass = defNursingClass != "" ? defNursingClass : "2";
                nursingClass = nursingClass != -1 ? nursingClass : Convert.ToInt32(defNursingClass);
                // The patient stay id arrives as text. A non-numeric value throws here, after the
                // account checks have already passed.
                patInHosId = Convert.ToDecimal(PatInHosId);

                FacePatComm localFacePatComm = new FacePatComm(localTransfer, this.hisDataObj);
                FaceWardsComm localFaceWardsComm = new FaceWardsComm(localTransfer, this.hisDataObj);
                InPatsBL localInPatsBL = new InPatsBL(localTransfer, this.hisDataObj);

                // Each guard marks LastOperationSuccess false before throwing, so the shared
                // transfer is in a failed state when the catch calls RollbackTran.
                ZYHISModel.PatInHospital patInHospitalModel = localFacePatComm.GetPatInHospital(patInHosId);
                if (patInHospitalModel == null)
                {
                    localTransfer.LastOperationSuccess = false;
                    throw new Exception("安床失败！");
                }
                // The patient's current bed becomes BedIdSource of the use record, so the record
                // holds both the old bed and the target bed.
                bedIdSource = Convert.ToInt32(patInHospitalModel.BedId);
                if (chiefDocId != "")
                {
                    patInHospitalModel.PatClinicId = chiefDocId;
                }
                if (patInChargeDocId != "")
                {
                    patInHospitalModel.PatInChargeDocId = patInChargeDocId;
                }
                // The extended record is required here because its PatCondition is copied into the
                // clinic info log further down.
                PatInHosExtended patInHosExtendedModel = localFacePatComm.GetPatInHosExtended(patInHosId);
                if (patInHosExtendedModel == null)
                {
                    localTransfer.LastOperationSuccess = false;
                    throw new Exception("安床失败！");
                }
                // The ward passed by the caller must still equal the patient's stored ward. A
                // patient moved to another ward after the caller loaded the list is rejected.
                if (patInHospitalModel.PatWardId != WardId)
                {
                    localTransfer.LastOperationSuccess = false;
                    throw new Exception("此患者已修改病区，不是本病区患者，不能安床！！");
                }

                //判断当前病人的包床状态
                int currPatBedStatus = localFaceWardsComm.GetInPatBedStatus(patInHosId);
                // Status 2 from GetInPatBedStatus is rejected with a message asking to cancel the
                // reserved bed first. Any other value proceeds.
                if (currPatBedStatus == 2)
                {
                    localTransfer.LastOperationSuccess = false;
                    throw new Exception("该患者为包床患者，请先取消包床后再安排新床位！");
                }

                #region 构造安床相关模型

                BedUseRecord bedUseRecord = new BedUseRecord();
                bedUseRecord.BedId = bedId;
                bedUseRecord.BedIdSource = bedIdSource;
                bedUseRecord.BedPatInId = patInHosId;
                bedUseRecord.DeptId = WardId;
                bedUseRecord.CreateTime = this.hisDataObj.DateTimeNow;
                bedUseRecord.EventTypeId = 1;
                // A PatStatus strictly between 2000 and 3000 selects operate type 2, the infant
                // case; any other status selects 1. For example, 2001 gives 2, while 2000 and 3000
                // give 1. The same range sets OperType below, so the two tests must be changed
                // together.
                if (patInHospitalModel.PatStatus > 2000 && patInHospitalModel.PatStatus < 3000)
                {
                    bedUseRecord.OperateTypeId = 2;//婴儿安床
                }
                else
                {
                    bedUseRecord.OperateTypeId = 1;//安床
                }
                bedUseRecord.OperatorId = this.hisDataObj.UserSysId;

                ZYHISBLLComm.Wards.ParamPatChangeBed patChangeBedPara = new ZYHISBLLComm.Wards.ParamPatChangeBed();
                patChangeBedPara.bedUseRecordModel = bedUseRecord;
                patChangeBedPara.PatInHosId = patInHosId;
                patChangeBedPara.InPatId = patInHospitalModel.InPatId;
                // bedStatus 1 and the OperType string go to InPatChangeBed together with the bed
                // use record and the patient model.
                patChangeBedPara.bedStatus = 1;
                if (patInHospitalModel.PatStatus > 2000 && patInHospitalModel.PatStatus < 3000)
                {
                    patChangeBedPara.OperType = "2";//婴儿安床
                }
                else
                {
                    patChangeBedPara.OperType = "1";//安床
                }
                patChangeBedPara.PatInHospitalModel = patInHospitalModel;
                // This clinician model is replaced by clinicsModel at the end of the region. Only
                // clinicsModel reaches InPatChangeBed.
                patChangeBedPara.PatClinicanModel = new ZYHISModel.PatClinican();
                patChangeBedPara.PatClinicanModel.InHosDocId = inResidentId;
                patChangeBedPara.PatClinicanModel.PatInChargeDocId = patInChargeDocId;

                #region 构造病历组提交安床参数

                string wardInDoctorId = "";
                string patChiefDoctorId = string.Empty;
                string patInChageDoctorId = string.Empty;
                // The doctor assigned to the target bed. It becomes the resident when the input
                // gives no usable ResidentId.
                DataTable wardInDoctorDT = localFaceWardsComm.GetInHodDocByBedId(bedId);
                // The clinician row currently stored for this stay. Tables[0] is read directly, so
                // the call must return a DataSet with at least one table.
                DataTable patClinicInfoDT = localFaceWardsComm.GetPatClinicInfoListByHosIdAndPatId(patInHospitalModel.PatInHosId, patInHospitalModel.InPatId).Tables[0];

                if (wardInDoctorDT.Rows.Count > 0)
                {
                    wardInDoctorId = wardInDoctorDT.Rows[0]["IN_HOS_DOC_ID"].ToString();//病区床位指派医师
                }
                if (patClinicInfoDT.Rows.Count > 0)
                {
                    // DBNull.ToString() yields an empty string, so both a null cell and an empty
                    // cell end as an empty charge-doctor id.
                    patInChageDoctorId = string.IsNullOrEmpty(patClinicInfoDT.Rows[0]["PAT_IN_CHARGE_DOC_ID"].ToString()) ||
                        (patClinicInfoDT.Rows[0]["PAT_IN_CHARGE_DOC_ID"].ToString() == "") ? "" : 
                        patClinicInfoDT.Rows[0]["PAT_IN_CHARGE_DOC_ID"].ToString();  //该患者的管床医师
                    patChiefDoctorId = patClinicInfoDT.Rows[0]["CHIEF_DOC_ID"].ToString();  //该患者的第一责任医师
                }

                PatClinican clinicsModel = new PatClinican();
                clinicsModel.PatInHosId = patInHosId;
                clinicsModel.InPatId = patInHospitalModel.InPatId;
                // Resident fallback: an empty or -1 ResidentId takes the bed's assigned doctor.
                // The later InHosDocId assignment reads inResidentId in both branches, so the
                // stored value is always the chosen one. Input R7 stays R7, while input -1 on a
                // bed assigned to D3 becomes D3.
                if (inResidentId == "" ||inResidentId == "-1")
                {
                    inResidentId = wardInDoctorId;
                }
                else
                {
                    clinicsModel.InHosDocId = inResidentId;
                }
                // The chief doctor always comes from the stored clinician row, never from the
                // input. It is empty when no row exists.
                clinicsModel.ChiefDocId = patChiefDoctorId;
                // Charge doctor: the input value unless it is empty or -1, in which case the
                // stored row's value is used. For example, input -1 with a stored D5 gives D5,
                // while input D8 gives D8.
                clinicsModel.PatInChargeDocId = !(patInChargeDocId != "" && patInChargeDocId != "-1") ? patInChageDoctorId : patInChargeDocId;
                clinicsModel.InHosDocId = inResidentId; //住院医师ID
                clinicsModel.ManageBedNurseId = manageBedNurseId;
                patChangeBedPara.PatClinicanModel = clinicsModel;

                #endregion
                //构造安床更新患者分级护理模型
                DataSet patInPatInfo = localFacePatComm.GetInPatInfoById(patInHosId);
                // The clinic info log snapshots the final clinician choices from clinicsModel, the
                // resolved nursing class and the patient's condition and diagnosis. It must
                // therefore be built after clinicsModel is complete.
                ZYHISModel.Event.PatClinicInfoLog patClinicInfoLogModel = new ZYHISModel.Event.PatClinicInfoLog();
                patClinicInfoLogModel.PatInHosId = patInHosId;
                // Row 0 of the patient info supplies birth date and phone. An empty result throws
                // here and the placement fails; a null BIRTHDATE also makes Convert.ToDateTime
                // throw.
                patClinicInfoLogModel.Birthdate = Convert.ToDateTime(patInPatInfo.Tables[0].Rows[0]["BIRTHDATE"]);
                patClinicInfoLogModel.ChiefDocId = clinicsModel.ChiefDocId;
                patClinicInfoLogModel.CreateTime = this.hisDataObj.DateTimeNow;
                patClinicInfoLogModel.DataSource = 2;
                patClinicInfoLogModel.InHosDocId = clinicsModel.InHosDocId;
                patClinicInfoLogModel.ManageBedNurseId = clinicsModel.ManageBedNurseId;
                patClinicInfoLogModel.NursingClass = nursingClass;
                patClinicInfoLogModel.OperatorId = this.hisDataObj.UserSysId;
                patClinicInfoLogModel.PatClinicId = patInHospitalModel.PatClinicId;
                patClinicInfoLogModel.PatCondition = patInHosExtendedModel.PatCondition;
                patClinicInfoLogModel.PatInChargeDocId = clinicsModel.PatInChargeDocId;
                patClinicInfoLogModel.PatInDemo1 = patInHospitalModel.PatInDemo1;
                patClinicInfoLogModel.PatInDemo2 = patInHospitalModel.PatInDemo2;
                patClinicInfoLogModel.PatInDemo3 = patInHospitalModel.PatInDemo3;
                patClinicInfoLogModel.PatMainDiagnoseId = patInHospitalModel.PatMainDiagnoseId;
                patClinicInfoLogModel.Telphone = patInPatInfo.Tables[0].Rows[0]["TELPHONE"].ToString();
                patChangeBedPara.PatClinicInfoLogModel = patClinicInfoLogModel;

                #endregion

                #region 安床操作
                string errMsg = "";
                // InPatChangeBed may fill errMsg by reference. Its text is reported when present;
                // otherwise the generic failure message is used.
                bool returnBoo = localFaceWardsComm.InPatChangeBed(patChangeBedPara, ref errMsg);
                if (!returnBoo)
                {
                    localTransfer.LastOperationSuccess = false;
                    if (errMsg != "")
                    {
                        throw new Exception(errMsg);
                    }
                    else
                    {
                        throw new Exception("安床失败！");
                    }
                }
                // When SelectPatientSetBedTime returns false, UpdateSetBedTime stores the bed time
                // from the use record. A true result skips the update, and only a failed update
                // aborts the placement.
                returnBoo = localFaceWardsComm.SelectPatientSetBedTime(bedUseRecord.BedPatInId);
                if (!returnBoo)
                {
                    returnBoo = localFaceWardsComm.UpdateSetBedTime(bedUseRecord);
                    if (!returnBoo)
                    {
                        localTransfer.LastOperationSuccess = false;
                        throw new Exception("安床失败！");
                    }
                }

                // Clinician ids are saved separately after the bed change. The extended record is
                // then updated with the resolved nursing class, with the literal 0 passed as
                // given.
                returnBoo = localFaceWardsComm.InPatClinicInfoSave(clinicsModel);
                if (!returnBoo)
                {
                    localTransfer.LastOperationSuccess = false;
                    throw new Exception("安床失败！");
                }
                returnBoo = localInPatsBL.ModiPatInHospitalExetendForSetBed(patInHosId, 0, nursingClass);
                if (!returnBoo)
                {
                    localTransfer.LastOperationSuccess = false;
                    throw new Exception("安床失败！");
                }
                // Fixed charges run only when the ChangeBedConfig PatInFixCharge setting is
                // exactly 1. Any other value, including an empty one, skips them.
                string inPatFixCharge = ConfigHsz.GetConfigValueForValue("ChangeBedConfig", "PatInFixCharge");
                if (inPatFixCharge == "1")
                {
                    ZYHISBLLComm.FixCharge.InFixChargePatsBL fixChargePatsBL = new ZYHISBLLComm.FixCharge.InFixChargePatsBL(localTransfer, this.hisDataObj);
                    returnBoo = fixChargePatsBL.ChargePatFixChargeBySP(patInHosId);
                    if (!returnBoo)
                    {
                        localTransfer.LastOperationSuccess = false;
                        throw new Exception("安床失败！");
                    }
                }
                ZYHISBLLComm.FaceMessage localfaceMessage = new FaceMessage(localTransfer, this.hisDataObj);
                // Updates class 6 messages for this ward whose parameter string carries this stay
                // and patient, passing the status lists 1,2 and 3 as given. Its result is not
                // tested, so the placement continues either way.
                localfaceMessage.ModifyMessageRecordStatusByMessageClassIdWardIdPara(6, WardId,
                 String.Format("&patInHosId={0}& inPatId={1}&operType=1&SetBed=1", PatInHosId, patInHospitalModel.InPatId), "1,2", "3");

                #endregion

                // Reached only when no step above threw; finishes the work of every object sharing
                // localTransfer.
                localTransfer.ExecuteAll();
            }
            catch (Exception error)
            {
                // The exception message becomes ErrMsg and decides the flags below. Any thrown
                // text, including a NullReferenceException from a missing required node, therefore
                // reaches the caller.
                err = error.Message;
                localTransfer.RollbackTran();

            }
            // Success depends only on err being empty. A successful call gives FlagSuc 1 with the
            // placed bed, so BedId 12 returns ReturnValue 12. Any failure gives FlagSuc 0 and
            // ReturnValue -1.
            FlagSuc = err == "" ? "1" : "0";
            ReturnValue = err == "" ? bedId.ToString() : "-1";

            //返回xml字符串
            return getReturnXmlStr(FlagSuc, ReturnValue, err);
        }

        /// <summary>
        /// 病人换床
        /// </summary>
        /// <param name="WardId"></param>
        /// <param name="PatInHosId"></param>
        /// <param name="UserSysId"></param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string ChangeBed(string WardId, string PatInHosId, string UserSysId, string InValue)
        {
            string FlagSuc = "0";
            string err = "";
            string ReturnValue = "";
            ITransfer localTransfer = new Transfer();
            decimal patInHosId = Convert.ToDecimal(PatInHosId);
            int nursingClass = -1;
            string patInChargeDocId = "";
            string inResidentId = "";
            string manageBedNurseId = "";
            // Variables ending in 1 hold values from the stored clinician row and serve as
            // fallbacks when the matching input id is empty or -1.
            string patInChargeDocId1 = "";
            string chiefDocId1 = "";
            string inResidentId1 = "";
            string chiefDocId = "";
            int bedIdSource = -1;
            int bedId = -1;
            try
            {
                //初始化hisDataObj
                if (this.hisDataObj == null)
                {
                    //获取当前数据库信息
                    this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                this.hisDataObj.UserSysId = UserSysId;
                //获取操作员的信息
                ZYHISModel.SystemUser sysUser = this.GetSysUser(this.hisDataObj.UserSysId);
                if (sysUser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (sysUser.IsInvalid == true)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                this.hisDataObj.HospitalId = sysUser.HospitalId;
                this.hisDataObj.DeptId = sysUser.DeptId;
                this.hisDataObj.WardId = WardId;
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(InValue);
                // SourceBedId and TargetBedId are both required. bedId holds the target, and it is
                // the value returned on success.
                bedIdSource = Convert.ToInt32(this.GetXmlNodeValue(xmlDoc, "data", "SourceBedId"));
                bedId = Convert.ToInt32(this.GetXmlNodeValue(xmlDoc, "data", "TargetBedId"));
                if (this.GetXmlNode(xmlDoc, "data", "PatClinicId") != null)
                {
                    chiefDocId = this.GetXmlNodeValue(xmlDoc, "data", "PatClinicId").ToString();
                }
                if (this.GetXmlNode(xmlDoc, "data", "PatInChargeDocId") != null)
                {
                    patInChargeDocId = this.GetXmlNodeValue(xmlDoc, "data", "PatInChargeDocId").ToString();
                }
                if (this.GetXmlNode(xmlDoc, "data", "ResidentId") != null)
                {
                    inResidentId = this.GetXmlNodeValue(xmlDoc, "data", "ResidentId").ToString();
                }
                if (this.GetXmlNode(xmlDoc, "data", "ManageBedNurseId") != null)
                {
                    manageBedNurseId = this.GetXmlNodeValue(xmlDoc, "data", "ManageBedNurseId").ToString();
                }
                if (this.GetXmlNode(xmlDoc, "data", "NursingClass") != null)
                {
                    nursingClass = Convert.ToInt32(this.GetXmlNodeValue(xmlDoc, "data", "NursingClass").ToString());
                }
                FacePatComm localFacePatComm = new FacePatComm(localTransfer, this.hisDataObj);
                FaceWardsComm localFaceWardsComm = new FaceWardsComm(localTransfer, this.hisDataObj);
                InPatsBL localInPatsBL = new InPatsBL(localTransfer, this.hisDataObj);
                // PatClinicBL reads the stored clinician assignments used as fallbacks below.
                ZYHISBLLComm.Wards.PatClinicBL patClinicBL = new ZYHISBLLComm.Wards.PatClinicBL(localTransfer, this.hisDataObj);
                ZYHISModel.PatInHospital patInHospitalModel = localFacePatComm.GetPatInHospital(patInHosId);
                if (patInHospitalModel == null)
                {
                    localTransfer.LastOperationSuccess = false;
                    throw new Exception("换床失败！");
                }
                // The caller's ward must still match the patient's stored ward. Otherwise the
                // change is refused before any write.
                if (WardId != patInHospitalModel.PatWardId)
                {
                    localTransfer.LastOperationSuccess = false;
                    throw new Exception("该患者已经不在本病区，不能进行换床！！");
                }
                DataSet patClinicDs = patClinicBL.GetPatClinicInfoListByHosIdAndPatId(patInHospitalModel.PatInHosId, patInHospitalModel.InPatId);
                if (patClinicDs != null && patClinicDs.Tables[0].Rows.Count > 0)
                {
                    // Column mapping as written: chiefDocId1 takes IN_HOS_DOC_ID and inResidentId1
                    // takes MANAGE_BED_NURSE_ID. They feed the resident fallback and the nurse
                    // fallback below, respectively.
                    patInChargeDocId1 = patClinicDs.Tables[0].Rows[0]["PAT_IN_CHARGE_DOC_ID"].ToString();
                    chiefDocId1 = patClinicDs.Tables[0].Rows[0]["IN_HOS_DOC_ID"].ToString();
                    inResidentId1 = patClinicDs.Tables[0].Rows[0]["MANAGE_BED_NURSE_ID"].ToString();
                }
                // The extended record supplies the nursing class when the input gives none.
                PatInHosExtended patInHosExtendedModel = localFacePatComm.GetPatInHosExtended(patInHosId);
                if (patInHosExtendedModel == null)
                {
                    localTransfer.LastOperationSuccess = false;
                    throw new Exception("安床失败！");
                }

                #region 病历换床
                ZYHISBLLComm.Wards.PatChangeBedType changeBedType = new ZYHISBLLComm.Wards.PatChangeBedType();
                // Each id uses the input value unless it is empty or -1, otherwise a fallback. The
                // charge doctor and PatClinicId fall back to the patient record; the resident and
                // nurse fall back to the clinician row. Example: ResidentId -1 with a stored
                // IN_HOS_DOC_ID of D2 gives PatInHosDocId D2, while ManageBedNurseId N4 stays N4.
                changeBedType.ChangeBedType = 1;
                changeBedType.PatInChargeDocId = !(patInChargeDocId != "" && patInChargeDocId != "-1") ? patInHospitalModel.PatInChargeDocId : patInChargeDocId;
                changeBedType.PatInHosDocId = !(inResidentId != "" && inResidentId != "-1") ? chiefDocId1 : inResidentId;
                changeBedType.ManageBedNurseId = !(manageBedNurseId != "" && manageBedNurseId != "-1") ? inResidentId1 : manageBedNurseId;
                changeBedType.PatClinicId = !(chiefDocId != "" && chiefDocId != "-1") ? patInHospitalModel.PatClinicId : chiefDocId;
                // The nursing class falls back to the extended record, not to the configuration
                // default that AnnBed uses.
                changeBedType.NursingClass = nursingClass != -1 ? nursingClass : patInHosExtendedModel.NursingClass;
                #endregion

                #region 换床操作
                // This FaceWardsComm is built from hisDataObj only, unlike localFaceWardsComm,
                // which is built with localTransfer. The bed change goes through this object with
                // change mode 1.
                ZYHISBLLComm.FaceWardsComm localfaceWardsComm = new ZYHISBLLComm.FaceWardsComm(this.hisDataObj);
                string returnMsg = "";
                string cureSwitch = "";
                // Source bed, target bed, operator and the clinician settings go in. returnMsg
                // carries the failure text when the change is refused.
                bool returnBoo = localfaceWardsComm.InPatChangeBed(bedIdSource, bedId, this.hisDataObj.UserSysId, 1, changeBedType, ref returnMsg, ref cureSwitch);
                if (!returnBoo)
                {
                    localTransfer.LastOperationSuccess = false;
                    if (returnMsg != "")
                    {
                        throw new Exception(returnMsg);
                    }
                    else
                    {
                        throw new Exception("换床失败！");
                    }
                }
                // Reached only when the change reported success.
                localTransfer.ExecuteAll();

                #endregion
            }
            catch (Exception error)
            {
                err = error.Message;
                localTransfer.RollbackTran();

            }
            // Same result rule as AnnBed: FlagSuc 1 with the target bed id, otherwise 0 and -1.
            FlagSuc = err == "" ? "1" : "0";
            ReturnValue = err == "" ? bedId.ToString() : "-1";

            //返回xml字符串
            return getReturnXmlStr(FlagSuc, ReturnValue, err);
        }

        /// <summary>
        /// 获取输入编码的诊断
        /// </summary>
        /// <returns></returns>
        public string GetDiagnosisByInputCode(string InValue)
        {
            string FlagSuc = "0";
            string err = "";
            String ReturnValue = "";
            ITransfer localTransfer = new Transfer();
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(InValue);
                // inputCode is required. The four filters default to topNum 50, diagnosisProp 1,
                // isInvalid 0 and diagnosisType -1 when their nodes are absent.
                string inputCode = this.GetXmlNodeValue(xmlDoc, "data", "inputCode");
                string topNum = "50";
                string diagnosisProp = "1";
                string isInvalid = "0";
                int diagnosisType = -1;
                if (this.GetXmlNode(xmlDoc, "data", "topNum") != null)
                {
                    topNum = this.GetXmlNodeValue(xmlDoc, "data", "topNum").ToString();
                }
                if (this.GetXmlNode(xmlDoc, "data", "diagnosisProp") != null)
                {
                    diagnosisProp = this.GetXmlNodeValue(xmlDoc, "data", "diagnosisProp").ToString();
                }
                if (this.GetXmlNode(xmlDoc, "data", "isInvalid") != null)
                {
                    isInvalid = this.GetXmlNodeValue(xmlDoc, "data", "isInvalid").ToString();
                }
                if (this.GetXmlNode(xmlDoc, "data", "diagnosisType") != null)
                {
                    diagnosisType = Convert.ToInt32(this.GetXmlNodeValue(xmlDoc, "data", "diagnosisType").ToString());
                }
                // The DAL is resolved from the inherited transfer, not from localTransfer.
                IDiagNosisDAL localDiagNosisDAL = GetDALInstance<IDiagNosisDAL>(transfer);
                DataSet ds = localDiagNosisDAL.GetDiagnosisByInputCode(inputCode, topNum, diagnosisProp, isInvalid, diagnosisType);
                // An empty result counts as an error. A search with no matches therefore returns
                // FlagSuc 0 and the dictionary failure message instead of an empty list.
                if (ds == null || ds.Tables[0].Rows.Count == 0)
                {
                    throw new Exception("获取诊断信息字典失败！");
                }
                // Each row becomes one element holding the dictionary columns, with tag names
                // spelled exactly as written here, and clients parse by these names. Cell text is
                // appended without escaping, and a DBNull cell becomes an empty element.
                StringBuilder strXmlData = new StringBuilder();
                foreach (DataRow Dr in ds.Tables[0].Rows)
                {
                    strXmlData.Append("<dianosis>");
                    strXmlData.Append("<diagnosisId>" + Dr["DIAGNOSIS_ID"].ToString() + "</diagnosisId>");
                    strXmlData.Append("<diagnosisCode>" + Dr["DIAGNOSIS_CODE"].ToString() + "</diagnosisCode>");
                    strXmlData.Append("<diagnosisName>" + Dr["DIAGNOSIS_NAME"].ToString() + "</diagnosisName>");
                    strXmlData.Append("<inputCode>" + Dr["INPUT_CODE"].ToString() + "</inputCode>");
                    strXmlData.Append("<fullCode>" + Dr["FULL_CODE"].ToString() + "</fullCode>");
                    strXmlData.Append("<otherCode>" + Dr["OTHER_CODE"].ToString() + "</otherCode>");
                    strXmlData.Append("<flagIncalid>" + Dr["FLAG_INVALID"].ToString() + "</flagIncalid>");
                    strXmlData.Append("<orderNo>" + Dr["ORDER_NO"].ToString() + "</orderNo>");
                    strXmlData.Append("<diagnosisType>" + Dr["DIAGNOSIS_TYPE"].ToString() + "</diagnosisType>");
                    strXmlData.Append("<upDiagnosisId>" + Dr["UP_DIAGNOSIS_ID"].ToString() + "</upDiagnosisId>");
                    strXmlData.Append("<falgEnd>" + Dr["FLAG_END"].ToString() + "</falgEnd>");
                    strXmlData.Append("<flagOut>" + Dr["FLAG_OUT"].ToString() + "</flagOut>");
                    strXmlData.Append("<flagIn>" + Dr["FLAG_IN"].ToString() + "</flagIn>");
                    strXmlData.Append("<flagOutIsred>" + Dr["FLAG_OUT_ISRED"].ToString() + "</flagOutIsred>");
                    strXmlData.Append("<falgInIsred>" + Dr["FLAG_IN_ISRED"].ToString() + "</falgInIsred>");
                    strXmlData.Append("<icdCount>" + Dr["ICD_COUNT"].ToString() + "</icdCount>");
                    strXmlData.Append("<diagnosisProp>" + Dr["DIAGNOSIS_PROP"].ToString() + "</diagnosisProp>");
                    strXmlData.Append("<hospitalId>" + Dr["HOSPITAL_ID"].ToString() + "</hospitalId>");
                    strXmlData.Append("<userSysId>" + Dr["USER_SYS_ID"].ToString() + "</userSysId>");
                    strXmlData.Append("<userId>" + Dr["USER_ID"].ToString() + "</userId>");
                    strXmlData.Append("<deptId>" + Dr["DEPT_ID"].ToString() + "</deptId>");
                    strXmlData.Append("<diagnosisLevel>" + Dr["DIAGNOSIS_LEVEL"].ToString() + "</diagnosisLevel>");
                    strXmlData.Append("<icdDiagnosisCode>" + Dr["ICD_DIAGNOSIS_CODE"].ToString() + "</icdDiagnosisCode>");
                    strXmlData.Append("<icdDiagnosisName>" + Dr["ICD_DIAGNOSIS_NAME"].ToString() + "</icdDiagnosisName>");
                    strXmlData.Append("</dianosis>");

                }
                // The elements have no single root of their own, so getReturnXmlStr nests them
                // inside ReturnValue. For example, two matches give
                // <ReturnValue><dianosis>…</dianosis><dianosis>…</dianosis></ReturnValue>.
                ReturnValue = strXmlData.ToString();
            }
            catch (Exception error)
            {
                err = error.Message;

            }
            // This read-only search has no rollback step. err alone decides the flag, and
            // ReturnValue stays empty on failure.
            FlagSuc = err == "" ? "1" : "0";
            //返回xml字符串
            return getReturnXmlStr(FlagSuc, ReturnValue, err);
        }

        /// <summary>
        /// 获取输入编码的手术信息 输入名称或编码，之后返回 名称编码 供医生选择
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string GetSurgeriesByInputCode(string InValue)
        {
            string FlagSuc = "0";
            string err = "";
            String ReturnValue = "";
            ITransfer localTransfer = new Transfer();
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(InValue);
                // inputCode is required. topNum 50, isInvalid 0 and isHisUse 1 apply unless their
                // nodes are given.
                string inputCode = this.GetXmlNodeValue(xmlDoc, "data", "inputCode");
                string topNum = "50";
                string isInvalid = "0";
                string isHisUse = "1";
                if (this.GetXmlNode(xmlDoc, "data", "topNum") != null)
                {
                    topNum = this.GetXmlNodeValue(xmlDoc, "data", "topNum").ToString();
                }
                if (this.GetXmlNode(xmlDoc, "data", "isInvalid") != null)
                {
                    isInvalid = this.GetXmlNodeValue(xmlDoc, "data", "isInvalid").ToString();
                }
                if (this.GetXmlNode(xmlDoc, "data", "isHisUse") != null)
                {
                    isHisUse = this.GetXmlNodeValue(xmlDoc, "data", "isHisUse").ToString();
                }
                ISurgeriesDAL localsurgeriesDAL = GetDALInstance<ISurgeriesDAL>(transfer);
                DataSet ds = localsurgeriesDAL.GetSurgeriesByInputCode(inputCode, topNum, isInvalid, isHisUse);
                // No matches fail the call with the same message text that the diagnosis search
                // uses.
                if (ds == null || ds.Tables[0].Rows.Count == 0)
                {
                    throw new Exception("获取诊断信息字典失败！");
                }
                // One <surgeries> element per row. Each named column must exist in the DataSet, or
                // the DataRow indexer throws ArgumentException and the call fails.
                StringBuilder strXmlData = new StringBuilder();
                foreach (DataRow Dr in ds.Tables[0].Rows)
                {
                    strXmlData.Append("<surgeries>");
                    strXmlData.Append("<surgeriesId>" + Dr["SURGERIES_ID"].ToString() + "</surgeriesId>");
                    strXmlData.Append("<surgeriesCode>" + Dr["SURGERIES_CODE"].ToString() + "</surgeriesCode>");
                    strXmlData.Append("<surgeriesName>" + Dr["SURGERIES_NAME"].ToString() + "</surgeriesName>");
                    strXmlData.Append("<inputCode>" + Dr["INPUT_CODE"].ToString() + "</inputCode>");
                    strXmlData.Append("<fullCode>" + Dr["FULL_CODE"].ToString() + "</fullCode>");
                    strXmlData.Append("<flagIncalid>" + Dr["FLAG_INVALID"].ToString() + "</flagIncalid>");
                    strXmlData.Append("<orderNo>" + Dr["ORDER_NO"].ToString() + "</orderNo>");
                    strXmlData.Append("<surgeryClassId>" + Dr["SURGERY_CLASS_ID"].ToString() + "</surgeryClassId>");
                    strXmlData.Append("<surgeryClassName>" + Dr["SURGERY_CLASS_NAME"].ToString() + "</surgeryClassName>");
                    strXmlData.Append("<operGrade>" + Dr["OPER_GRADE"].ToString() + "</operGrade>");
                    strXmlData.Append("<flagHisUse>" + Dr["FLAG_HIS_USE"].ToString() + "</flagHisUse>");
                    strXmlData.Append("<flagMrUse>" + Dr["FLAG_MR_USE"].ToString() + "</flagMrUse>");
                    strXmlData.Append("<surgeryRank>" + Dr["SURGERY_RANK"].ToString() + "</surgeryRank>");
                    strXmlData.Append("<keywords>" + Dr["KEYWORDS"].ToString() + "</keywords>");
                    strXmlData.Append("<incisionLevel>" + Dr["INCISION_LEVEL"].ToString() + "</incisionLevel>");
                    strXmlData.Append("</surgeries>");
                }
                ReturnValue = strXmlData.ToString();
            }
            catch (Exception error)
            {
                err = error.Message;

            }
            FlagSuc = err == "" ? "1" : "0";
            //返回xml字符串
            return getReturnXmlStr(FlagSuc, ReturnValue, err);
        }
        /// <summary>
        /// 查询医嘱内容
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string GetOrderContent(string InValue)
        {
            string FlagSuc = "0";
            string err = "";
            String ReturnValue = "";
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(InValue);
                // OrderCommentId is required and must be numeric; Convert.ToDecimal in the next
                // call throws otherwise.
                string orderCommentId = this.GetXmlNodeValue(xmlDoc, "data", "OrderCommentId");
                ZYHISBLLComm.Drug.FaceDrugComment faceDrugCommentComm = new ZYHISBLLComm.Drug.FaceDrugComment(hisDataObj);
                DataSet ds = faceDrugCommentComm.GetOrderCommentDetailDs(Convert.ToDecimal(orderCommentId));
                string facultyContent = "";
                string CommentMemo = "";
                // Only detail rows whose FAULT_TAB_TYPE is 0 or 3 are used. The filter is a
                // DataTable expression evaluated in memory.
                DataRow[] rows = ds.Tables[0].Select(" FAULT_TAB_TYPE IN(0,3) ");
                foreach (DataRow Dr in rows)
                {
                    // Contents are joined with | and memos with ||. For example, rows (A,m1) and
                    // (B,m2) give faultContent A|B and faultContentMemo m1||m2. While the
                    // accumulated content is still empty, the next row is treated as the first
                    // again.
                    if (facultyContent == "")
                    {
                        facultyContent = Dr["FAULT_CONTENT"].ToString();
                        CommentMemo = Dr["CONTENT_MEMO"].ToString();
                    }
                    else
                    {
                        facultyContent = facultyContent + "|" + Dr["FAULT_CONTENT"].ToString();
                        CommentMemo = CommentMemo + "||" + Dr["CONTENT_MEMO"].ToString();
                    }
                }
                StringBuilder strXmlData = new StringBuilder();
                strXmlData.Append("<orderContent>");
                strXmlData.Append("<faultContent>" + facultyContent + "</faultContent>");
                strXmlData.Append("<faultContentMemo>" + CommentMemo + "</faultContentMemo>");
                // MEMO and FEED_BACK_MEMO come from the first matching row only. With no matching
                // rows, both elements are empty.
                strXmlData.Append("<memo>" + (rows.Length == 0 ? "" : rows[0]["MEMO"].ToString()) + "</memo>");
                strXmlData.Append("<feedBackMemo>" + (rows.Length == 0 ? "" : rows[0]["FEED_BACK_MEMO"].ToString()) + "</feedBackMemo>");
                strXmlData.Append("</orderContent>");
                ReturnValue = strXmlData.ToString();
            }
            catch (Exception error)
            {
                err = error.Message;
            }
            // With zero matching rows the call still succeeds, returning an orderContent element
            // with all four children empty.
            FlagSuc = err == "" ? "1" : "0";
            //返回xml字符串
            return getReturnXmlStr(FlagSuc, ReturnValue, err);
        }
        /// <summary>
        /// 医生反馈医嘱
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string SaveCommentFeedBack(string InValue)
        {
            string FlagSuc = "0";
            string err = "";
            String ReturnValue = "";
            ITransfer localTransfer = new Transfer();
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(InValue);
                // All four nodes are required. decimal.Parse throws on a missing or non-numeric
                // id, and the catch reports the message.
                decimal orderCommentId = decimal.Parse(this.GetXmlNodeValue(xmlDoc, "data", "OrderCommentId"));
                decimal patInHosId = decimal.Parse(this.GetXmlNodeValue(xmlDoc, "data", "PatInHosId"));
                string FeedBackDocSysId = this.GetXmlNodeValue(xmlDoc, "data", "FeedBackDocSysId");
                string FeedBackMemo = this.GetXmlNodeValue(xmlDoc, "data", "FeedBackMemo");
                if (this.hisDataObj == null)
                {
                    //获取当前数据库信息
                    this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                // The feedback doctor acts as operator. The message's source user and source
                // department therefore come from this doctor's account.
                this.hisDataObj.UserSysId = FeedBackDocSysId;
                //获取操作员的信息
                ZYHISModel.SystemUser sysUser = this.GetSysUser(FeedBackDocSysId);
                if (sysUser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (sysUser.IsInvalid == true)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                this.hisDataObj.HospitalId = sysUser.HospitalId;
                this.hisDataObj.DeptId = sysUser.DeptId;
                ZYHISBLLComm.Drug.FaceDrugComment faceDrugCommentComm = new ZYHISBLLComm.Drug.FaceDrugComment(localTransfer, hisDataObj);
                ZYHISModel.DRUG.OrderCommentMain orderCommentMainModel = new ZYHISModel.DRUG.OrderCommentMain();
                // The object created above is replaced by the stored model. Only the feedback memo
                // and the feedback doctor are changed before the update.
                orderCommentMainModel = faceDrugCommentComm.GetOrderCommentModelByOrderCommentId(orderCommentId);
                orderCommentMainModel.FeedBackMemo = FeedBackMemo;
                orderCommentMainModel.FeedBackDocSysId = FeedBackDocSysId;
                bool isSuccess = faceDrugCommentComm.UpdateOrderCommentMain(orderCommentMainModel);
                // Failures inside the try return early after rolling back. They come back with an
                // empty ReturnValue and a fixed message instead of passing through the catch.
                if (!isSuccess)
                {
                    localTransfer.LastOperationSuccess = false;
                    localTransfer.RollbackTran();
                    err = "更新医嘱点评反馈意见失败！";
                    return getReturnXmlStr("0", "", err);
                }

                #region  生成医嘱点评反馈消息推送
                ZYHISBLLComm.InPatsBL InpatBll = new InPatsBL(hisDataObj);
                // InPatsBL is built from hisDataObj only. It supplies the admission code and
                // patient name used to compose the message.
                ZYHISModel.PatInHospital patHos = InpatBll.GetAllHosPatByHosId(Convert.ToDecimal(patInHosId));
                // The parameter string identifies this feedback. Stay 5, patient 7, comment 9 and
                // doctor u1 give &PatInHosId=5&InPatId=7&OrderCommentId=9&DocId=u1&Create=1.
                string messageContentIdVarchar = "&PatInHosId=" + patInHosId.ToString() + "&InPatId=" + patHos.InPatId.ToString()
                    + "&OrderCommentId=" + orderCommentId.ToString() + "&DocId=" + FeedBackDocSysId + "&Create=1";
                ZYHISBLLComm.FaceUserComm faceUserComm = new ZYHISBLLComm.FaceUserComm(hisDataObj);
                ZYHISModel.SystemUser orderComfirDoctor = faceUserComm.GetSystemUserByIdWithFullInfo(orderCommentMainModel.CommentSysId);                // 根据医师ID查医师详细信息（包括所属病区）
                string patName = InpatBll.GetAllHosPatNameByHosId(Convert.ToDecimal(patInHosId));
                DataSet msds = new DataSet();
                // The commenting doctor receives the message. When no such user is found, deptId
                // and UserSysId are empty and the target type is 10 instead of 1.
                string deptId = orderComfirDoctor == null ? "" : orderComfirDoctor.DeptId.ToString();
                int toType = orderComfirDoctor == null ? 10 : 1;
                ZYHISBLLComm.FaceMessage messageComm = new ZYHISBLLComm.FaceMessage(localTransfer, hisDataObj);
                // Looks for an existing class 303 message with status '1' or '2' between the
                // recipient's department and the sender's department that carries the same
                // parameter string. The list arguments are passed already wrapped in single
                // quotes.
                msds = messageComm.GetMessageRecordByMessgeClassID(303, "'1','2'", "'" + deptId + "'", "'" + hisDataObj.DeptId
                + "'", messageContentIdVarchar, "0", "0");
                // A null DataSet or an empty first table both count as no message yet.
                if (msds == null || msds.Tables[0] == null || msds.Tables[0].Rows.Count <= 0)//避免重复发送
                {
                    ZYHISModel.COMM.MessageRecord messageRecordModel = new ZYHISModel.COMM.MessageRecord();
                    messageRecordModel.CreateTime = hisDataObj.DateTimeNow;
                    messageRecordModel.DeptId = deptId;
                    messageRecordModel.MessageClassId = 303;
                    // The text includes the admission code and patient name. Status is 1, Reader
                    // is empty and ReadTime is set to the creation time.
                    messageRecordModel.MessageContent = "住院号为" + patHos.PatInHosCode + "的病人" + patName + "的医嘱有新的反馈消息！";
                    messageRecordModel.MessageContentIdVarchar = messageContentIdVarchar;
                    messageRecordModel.MessageStatus = "1";
                    messageRecordModel.MessageTitle = "医嘱点评反馈消息提示";
                    messageRecordModel.MessageToType = toType;
                    messageRecordModel.Reader = "";
                    messageRecordModel.ReadTime = hisDataObj.DateTimeNow;
                    messageRecordModel.SourceDept = hisDataObj.DeptId;
                    messageRecordModel.SourceUser = hisDataObj.UserSysId;
                    messageRecordModel.UserSysId = orderComfirDoctor == null ? "" : orderComfirDoctor.UserSysId;

                    isSuccess = messageComm.AddMessageRecord(messageRecordModel);        // 生成医嘱点评反馈消息
                    if (!isSuccess)
                    {
                        localTransfer.LastOperationSuccess = false;
                        localTransfer.RollbackTran();
                        err = "生成医嘱点评反馈意见消息失败！";
                        return getReturnXmlStr("0", "", err);
                    }
                }
                #endregion
                // Reached only when the update and any needed message were recorded without
                // failure.
                localTransfer.ExecuteAll();
            }
            catch (Exception error)
            {
                // Unlike the bed methods, this catch marks the transfer failed before rolling
                // back.
                localTransfer.LastOperationSuccess = false;
                localTransfer.RollbackTran();
                err = error.Message;

            }
            // ReturnValue stays empty on success as well, so only FlagSuc distinguishes the
            // outcomes.
            FlagSuc = err == "" ? "1" : "0";
            //返回xml字符串
            return getReturnXmlStr(FlagSuc, ReturnValue, err);
        }
        /// <summary>
        /// 删除挂号emr标记
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string ModifyRegisterForIsWriteEmrByIdNew(string InValue)
        {
            string FlagSuc = "0";
            string err = "";
            String ReturnValue = "";
            try
            {

                // The transfer is created inside the try and is not visible to the catch. Each
                // failure path therefore rolls back before throwing.
                ITransfer localtransfer = new Transfer();
                //初始化挂号业务类
                ZYHISBLLComm.Registers.RegisterBL register = new ZYHISBLLComm.Registers.RegisterBL(localtransfer, hisDataObj);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(InValue);
                // All four nodes are required. outPatId and isWritedEmr must also be numeric, or
                // the conversion throws before any update.
                decimal outpatId = Convert.ToDecimal(this.GetXmlNodeValue(xmlDoc, "data", "outPatId"));
                string registerId = this.GetXmlNodeValue(xmlDoc, "data", "registerId");
                string userSysId = this.GetXmlNodeValue(xmlDoc, "data", "userSysId");
                int isWritedEmr = Convert.ToInt32(this.GetXmlNodeValue(xmlDoc, "data", "isWritedEmr"));
                
            
                bool isSuccess = register.ModifyRegisterForIsWriteEmrById(registerId, outpatId, userSysId, isWritedEmr);
                if (!isSuccess)
                {
                    localtransfer.RollbackTran();
                    throw new Exception("更新患者书写门诊电子病历状态出错!");
                }
                // ExecuteAll's result is checked here. False rolls back and reports a commit
                // failure.
                if (!localtransfer.ExecuteAll())
                {
                    localtransfer.RollbackTran();
                    throw new Exception("提交事务失败!");
                }
                // Echoes the identifiers joined by underscores. Register R01, patient 123 and user
                // U9 give R01_123_U9.
                ReturnValue = registerId + "_" + outpatId.ToString() + "_" + userSysId;
            }
            catch (Exception error)
            {
                err = error.Message;

            }
            FlagSuc = err == "" ? "1" : "0";
            //返回xml字符串
            return getReturnXmlStr(FlagSuc, ReturnValue, err);
        }
        
        /// <summary>
        /// 根据输入编码查询药品名称
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string DrugOrderSelectionDrugSpec(string InValue)
        {
            // Returns JSON-style text, not the XML envelope. Errors are reported inside the same
            // array shape.
            StringBuilder strbJsonData = new StringBuilder(string.Empty);
            try
            {
                ZYHISBLLComm.Order.OrderChargeSelectBL orderCharge = new ZYHISBLLComm.Order.OrderChargeSelectBL(hisDataObj);
                //药医嘱查询
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(InValue);
                string inputCode = "";
                string exeDeptIds = "";
                string topNum = "50";
                // inputCode is required. topNum defaults to 50 and exeDeptIds to an empty string.
                inputCode = this.GetXmlNodeValue(xmlDoc, "data", "inputCode");

                if (this.GetXmlNode(xmlDoc, "data", "exeDeptIds") != null)
                {
                    exeDeptIds = this.GetXmlNodeValue(xmlDoc, "data", "exeDeptIds").ToString();
                }
                if (this.GetXmlNode(xmlDoc, "data", "topNum") != null)
                {
                    topNum = this.GetXmlNodeValue(xmlDoc, "data", "topNum").ToString();
                }
                // A non-empty comma-separated department list is passed through
                // StringHelper.GetStrJoinSingleQuotesFromStr before the query. An empty string is
                // passed as is.
                if (exeDeptIds != "")
                {
                    exeDeptIds = StringHelper.GetStrJoinSingleQuotesFromStr(exeDeptIds, ',');
                }
                DataSet ds = orderCharge.DrugOrderSelectionDrugSpec(inputCode, exeDeptIds, topNum);
                // Only a null DataSet is an error. An empty table yields [].
                if (ds == null)
                {
                    throw new Exception("查询药品医嘱信息错误!");
                }
                //把返回数据集转换成JSON字符串返回
                strbJsonData.Append("[");
                // Every column of every row is emitted as a string node named after the column, so
                // the output follows whatever columns the query returns. Each object is followed
                // by a comma, including the last.
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    JsonBuilder json = new JsonBuilder();
                    foreach (DataColumn column in ds.Tables[0].Columns)
                    {
                        json.addNode(new JsonNode(column.ColumnName, dr[column.ColumnName].ToString()));
                    }
                    strbJsonData.Append(json).Append(",");
                }
                strbJsonData.Append("]");
            }
            catch (Exception error)
            {
                // Partial output is discarded. It is replaced by one object whose key 错误信息 holds
                // the message, escaped by ProcessString and enclosed in single quotes.
                strbJsonData.Clear();
                strbJsonData.Append("[{错误信息:'" + this.ProcessString(error.Message) + "'}]");
            }
            //返回json字符串
            return strbJsonData.ToString();
        }
        
        /// <summary>
        /// 根据输入编码查询医疗医嘱
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string ChargeOrderSelection(string InValue)
        {
            // Same request and reply shape as DrugOrderSelectionDrugSpec, but the search goes
            // through ChargeOrderSelection.
            StringBuilder strbJsonData = new StringBuilder(string.Empty);
            try
            {
                ZYHISBLLComm.Order.OrderChargeSelectBL orderCharge = new ZYHISBLLComm.Order.OrderChargeSelectBL(hisDataObj);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(InValue);
                string inputCode = "";
                string exeDeptIds = "";
                string topNum = "50";
                inputCode = this.GetXmlNodeValue(xmlDoc, "data", "inputCode");
                if (this.GetXmlNode(xmlDoc, "data", "exeDeptIds") != null)
                {
                    exeDeptIds = this.GetXmlNodeValue(xmlDoc, "data", "exeDeptIds").ToString();
                }
                if (this.GetXmlNode(xmlDoc, "data", "topNum") != null)
                {
                    topNum = this.GetXmlNodeValue(xmlDoc, "data", "topNum").ToString();
                }
                // The department list gets the same conversion as in the drug search before the
                // query.
                if (exeDeptIds != "")
                {
                    exeDeptIds = StringHelper.GetStrJoinSingleQuotesFromStr(exeDeptIds, ',');
                }
                DataSet ds = orderCharge.ChargeOrderSelection(inputCode, exeDeptIds, topNum);
                // A null DataSet is the only error; no matches give [].
                if (ds == null)
                {
                    throw new Exception("查询医疗医嘱信息错误!");
                }
                strbJsonData.Append("[");
                // Every column becomes a node, and every object is followed by a comma.
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    JsonBuilder json = new JsonBuilder();
                    foreach (DataColumn column in ds.Tables[0].Columns)
                    {
                        json.addNode(new JsonNode(column.ColumnName, dr[column.ColumnName].ToString()));
                    }
                    strbJsonData.Append(json).Append(",");
                }
                strbJsonData.Append("]");
            }
            catch (Exception error)
            {
                // On failure the buffer is cleared so the caller receives only the error object.
                strbJsonData.Clear();
                strbJsonData.Append("[{错误信息:'" + this.ProcessString(error.Message) + "'}]");
            }
            return strbJsonData.ToString();
        }
        /// <summary>
        /// 根据输入编码查询药品用法
        /// </summary>
        /// <returns></returns>
        public string DrugUsages(string InValue)
        {
            StringBuilder strbJsonData = new StringBuilder(string.Empty);
            try
            {
                // Takes only inputCode and topNum; there is no department filter for usages.
                ZYHISBLLComm.DICT.UsagesForHerbalBL usagesForHerbal = new ZYHISBLLComm.DICT.UsagesForHerbalBL(hisDataObj);
                //药品用法查询
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(InValue);
                string inputCode = "";
                string topNum = "50";
                inputCode = this.GetXmlNodeValue(xmlDoc, "data", "inputCode");
                if (this.GetXmlNode(xmlDoc, "data", "topNum") != null)
                {
                    topNum = this.GetXmlNodeValue(xmlDoc, "data", "topNum").ToString();
                }
                // topNum is passed as text. With no topNum node it stays 50.
                DataSet ds = usagesForHerbal.GetDrugUsages(inputCode, topNum);
                // Only a null DataSet raises the usage error; no matches give [].
                if (ds == null)
                {
                    throw new Exception("查询药品用法信息错误!");
                }
                //把返回数据集转换成JSON字符串返回
                strbJsonData.Append("[");
                // Same row-to-object conversion as the other JSON searches.
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    ZYUtilTools.JsonBuilder json = new ZYUtilTools.JsonBuilder();
                    foreach (DataColumn column in ds.Tables[0].Columns)
                    {
                        json.addNode(new ZYUtilTools.JsonNode(column.ColumnName, dr[column.ColumnName].ToString()));
                    }
                    strbJsonData.Append(json).Append(",");
                }
                strbJsonData.Append("]");
            }
            catch (Exception error)
            {
                // Same error shape as the other JSON searches.
                strbJsonData.Clear();
                strbJsonData.Append("[{错误信息:'" + this.ProcessString(error.Message) + "'}]");
            }
            //返回json字符串
            return strbJsonData.ToString();

        }
        /// <summary>
        /// 根据输入编码查询药品频次
        /// </summary>
        /// <returns></returns>
        public string OrderFrequencies(string InValue)
        {
            StringBuilder strbJsonData = new StringBuilder(string.Empty);
            try
            {
                // Mirrors DrugUsages with FrequenciesBL as the data source.
                ZYHISBLLComm.DICT.FrequenciesBL frequencies = new ZYHISBLLComm.DICT.FrequenciesBL(hisDataObj);
                //医嘱执行频次查询
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(InValue);
                string inputCode = "";
                string topNum = "50";
                inputCode = this.GetXmlNodeValue(xmlDoc, "data", "inputCode");
                if (this.GetXmlNode(xmlDoc, "data", "topNum") != null)
                {
                    topNum = this.GetXmlNodeValue(xmlDoc, "data", "topNum").ToString();
                }
                // inputCode is required and topNum defaults to 50.
                DataSet ds = frequencies.GetOrderFrequencies(inputCode, topNum);
                if (ds == null)
                {
                    throw new Exception("查询医嘱执行频率信息错误!");
                }
                //把返回数据集转换成JSON字符串返回
                strbJsonData.Append("[");
                // Each row becomes one object whose node names equal the column names.
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    ZYUtilTools.JsonBuilder json = new ZYUtilTools.JsonBuilder();
                    foreach (DataColumn column in ds.Tables[0].Columns)
                    {
                        json.addNode(new ZYUtilTools.JsonNode(column.ColumnName, dr[column.ColumnName].ToString()));
                    }
                    strbJsonData.Append(json).Append(",");

                }
                strbJsonData.Append("]");
            }
            catch (Exception error)
            {
                // The error object replaces any rows already written.
                strbJsonData.Clear();
                strbJsonData.Append("[{错误信息:'" + this.ProcessString(error.Message) + "'}]");
            }
            //返回json字符串
            return strbJsonData.ToString();
        }
        /// <summary>
        /// 处理字符串中的特殊字符
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string ProcessString(string s)
        {
            // Backslashes are doubled first, so the backslashes added before quotes in the next
            // step are not doubled again.
            string result = s.Replace("\\", "\\\\");
            result = result.Replace("'", "\\'");
            // This pass also converts the quote just escaped, so an apostrophe ends as a backslash
            // followed by ’. For example, it's becomes it\’s.
            result = result.Replace("'", "’");
            // Line breaks are dropped so the message stays on one line inside the quoted value.
            result = result.Replace("\r", "");
            result = result.Replace("\n", "");
            return result;
        }
    }

}

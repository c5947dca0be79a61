/*
 * Takes outpatient doctor-station requests from the lab interface and turns each into one business
 * call: saving an outpatient diagnosis record from an XML payload, signing a prescription,
 * cancelling or deleting main orders, cancelling a prescription, and updating a prescription's
 * status. Every method follows the same pattern: make sure the shared hisDataObj exists, load the
 * doctor's account and stamp it onto hisDataObj (the status update skips this step), call a Face*
 * business object, and collect any error text in des. The reply is then built with
 * getReturnXmlStr, with flag "1" only when des is still empty. hisDataObj is a class member reused
 * across calls, so each method overwrites its user, hospital and department fields before creating
 * the business objects that read it. OutSaveDiagnose also builds a per-call Transfer, runs it at
 * the end and rolls it back on any exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Xml;
using ZYHISBLLComm;
using System.Data;
using ZYUtilTools;
using System.ServiceModel.Web;
using HISWebService.Common;
using ZYHISBLLZYGL;
using ZYHISModel;
using ZYHISDAL;
using RestSharp;
using Newtonsoft.Json.Linq;
using ZYHISModel.ViewModel;
using ZYHISDAL.Order;
using ZYHISDAL.Inpatient.ChargeInfo;
using ZYHISBLLComm.Diagnose;

/// <summary>
/// 实现LIS门诊相关的接口方法
/// </summary>

namespace HISWebService.LabInterface
{
    public partial class LabBll : AbstractBLL
    {

        #region 医生工作站医生信息

        #region 保存出科需要的门诊病历

        /// <summary>
        /// 保存出科需要的门诊病历
        /// </summary>
        /// <param name="DocSysId">医生的系统账号Id</param>
        /// <param name="OutPatId">患者的门诊Id</param>
        /// <param name="RegisterId">患者的挂号Id</param>
        /// <param name="DocRegisterId">医生挂号表Id</param>
        /// <param name="InValue">主诉单据信息</param>
        /// <returns>成功保存病历信息</returns>
        public string OutSaveDiagnose(string DocSysId, decimal OutPatId, decimal RegisterId, decimal DocRegisterId, string InValue)
        {
            // des holds the error text and stays empty on success; the final flag is derived from
            // it at the end of the method, and ext and result go back to the caller unchanged.
            string flag = "0";
            string des = "";
            string ext = "";
            string result = "";
            // Each diagnosis slot ends up in one of three states: 0 when its node is absent and
            // there is no earlier record, -1 when the node is present but empty (this clears the
            // slot), or a parsed or previously stored id.
            decimal diag1 = 0;           //诊断信息1
            string diagName1 = "";
            decimal diag2 = 0;           //诊断信息2
            string diagName2 = "";
            decimal diag3 = 0;           //诊断信息3
            string diagName3 = "";
            decimal diag4 = 0;           //诊断信息4
            string diagName4 = "";
            decimal diag5 = 0;           //诊断信息5
            string diagName5 = "";
            decimal diag6 = 0;           //诊断信息6
            string diagName6 = "";


            // Pulse and BloodSugar use -1 to mean "not supplied or not a number". The pressure and
            // temperature values stay as raw text.
            string SyatolicPressure = "";
            string DiastolicPressure = "";
            int Pulse = -1;
            decimal BloodSugar = -1;
            string Temperature = "";
            string TemperatureMax = "";

            bool flagPregnancy = false;
            #region 就医方式相关属性初始化
            // FlagFirst defaults to 1 and FlagSerious to 0. The same values are restored when the
            // payload holds text that does not parse as an integer.
            int FlagSerious = 0;             //是否病危
            int FlagFirst = 1;               //是否初诊
            string Symptoms = "";            //症状信息
            string OutDeal = "";             //门诊处置方式
            string outDealMemo = "";         //门诊处理备注
            string isTakeCharge = "0";       //是否治疗收费
            string IsCancelCharge = "0";       //是否取消挂号费 1:取消 0:未取消，默认未取消
            #endregion
            string Memo = "";                //备注信息
            decimal patWeight = 0;//体重 
            // "1" when a record already exists for this register and doctor. It decides below
            // whether the record is added or modified and which identity fields are written.
            string diagnoseExist = "0";      //病历是否已存在

            bool flagEmergency = false;//急诊标志
            // Both emergency times start at the local machine clock and fall back to it again when
            // their payload text does not parse.
            DateTime emergencyBTime = System.DateTime.Now;
            DateTime emergencyETime = System.DateTime.Now;
            string strExp = "0";    //默认不选择
            // strExp controls the precision of SufferDate. "0" (also used when the config is
            // empty) keeps only the date, so a save at 14:05:33 records midnight of that day. Any
            // other value keeps the time to the second.
            strExp = ZYHISBLLComm.ConfigMZYSZ.GetConfigValueForValue("DiagnoseInFoConfig", "IsSufferDataShort");   
            strExp = (strExp == "" ? "0" : strExp);
            try           //成功入库，失败返回"0"
            {
                // A fresh Transfer is created on every call and handed to FaceDiagnose. It is run
                // by ExecuteAll only at the end of the try block and rolled back in the catch, so
                // any earlier exception discards the work queued on it.
                transfer = new Transfer();
                //统一hisDataObj值
                if (hisDataObj == null)
                {
                    // Created only once per instance and then reused. The fields set on the next
                    // lines overwrite whatever an earlier call left behind.
                    hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = DocSysId;                
                // A missing or voided account throws. The catch below turns the exception message
                // into des, so the caller gets flag "0" with that text.
                ZYHISModel.SystemUser sysuser = GetSysUser(DocSysId);
                if (sysuser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (sysuser.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                // The hospital and department come from the doctor's account rather than from the
                // payload. The department id feeds the department-specific record-type lookup
                // below.
                hisDataObj.HospitalId = sysuser.HospitalId;
                hisDataObj.DeptId = sysuser.DeptId;
                //就诊时间
                DateTime SufferDate = strExp == "0" ? Convert.ToDateTime(hisDataObj.DateTimeNow.ToString("yyyy-MM-dd")) : Convert.ToDateTime(hisDataObj.DateTimeNow.ToString("yyyy-MM-dd HH:mm:ss"));
                XmlDocument xml = new XmlDocument();
                // LoadXml throws on malformed InValue. All fields are read below with absolute
                // paths under a root element named root.
                xml.LoadXml(InValue);

                ZYHISBLLComm.DepartmentBL departmentbl = new ZYHISBLLComm.DepartmentBL(hisDataObj);
                // DiagnoseTypeJC is resolved in order: the department's non-zero DiagnoseType,
                // then the global OutDiagnoseTypeConfig value, then "1". "1" stores the six slots
                // as they are, and any other value remaps them into the Chinese, Western and
                // symptom fields.
                string DiagnoseTypeJC = "";
                // 根据科室获取科室配置，如果没有获取到科室配置，就获取医生站门诊病历参数配置      
                ZYHISModel.OutDeptSpecial modelSpecial = departmentbl.GetOutDeptSpecial(hisDataObj.DeptId);
                if (modelSpecial != null && modelSpecial.DiagnoseType != 0)
                {
                    DiagnoseTypeJC = modelSpecial.DiagnoseType.ToString();
                }

                if (DiagnoseTypeJC == "")
                {
                    // 获取医生站门诊病历类型参数配置               
                    DiagnoseTypeJC = ZYHISBLLComm.ConfigMZYSZ.GetConfigValueForValue("OutDiagnoseTypeConfig", "DiagnoseType");

                    if (DiagnoseTypeJC == "")
                    {
                        DiagnoseTypeJC = "1";
                    }
                }
                var diagnos = new FaceDiagnose(transfer, hisDataObj);
                // Looks up the existing diagnosis for this register and doctor. Null means this
                // save creates a new record. Otherwise the stored values act as fallbacks for
                // absent slots and the record is modified in place.
                var diagnoTemp = diagnos.GetOutPatDiagnoseByRegisterIdAndDocId(RegisterId,DocSysId);
                int RegisterClassId1 = -1;
                #region 给变量赋值
                // RegisterClassId is the only node that must be present. Convert.ToInt32 throws on
                // non-integer text, which fails the whole save.
                if (xml.SelectSingleNode("/root/RegisterClassId") == null)
                {
                    throw new Exception("挂号类别不允许为空！");
                }
                RegisterClassId1 = Convert.ToInt32(xml.SelectSingleNode("/root/RegisterClassId").InnerText);//挂号类别id
                // Rules for slot 1, repeated for slots 2 to 6. DiagIdN with text is parsed
                // (non-numeric text throws), and DiagIdN empty gives -1. DiagIdN absent keeps the
                // stored id, or 0 when there is no record.
                if (xml.SelectSingleNode("/root/DiagId1") != null)
                {
                    if (xml.SelectSingleNode("/root/DiagId1").InnerText != "")
                    {
                        diag1 = Convert.ToDecimal(xml.SelectSingleNode("/root/DiagId1").InnerText);
                    }
                    else
                    {
                        diag1 = -1;
                    }
                }
                else
                {
                    if (diagnoTemp != null)
                    {
                        diag1 = diagnoTemp.DiagnoseId1;
                    }
                }

                // DiagNameN is taken as sent, even when it is empty. If it is absent while DiagIdN
                // is present, the save fails. If both are absent, the stored name is kept.
                if (xml.SelectSingleNode("/root/DiagName1") != null)
                {
                    diagName1 = xml.SelectSingleNode("/root/DiagName1").InnerText;
                }
                else
                {
                    if (xml.SelectSingleNode("/root/DiagId1") != null)
                    {
                        throw new Exception("DiagName1参数不允许为空！");
                    }
                    else
                    {
                        if (diagnoTemp != null)
                        {
                            diagName1 = diagnoTemp.DiagnoseName1;
                        }
                    }
                }
                // Slot 2 follows the same id rules as slot 1. Sending only DiagName2 without
                // DiagId2 keeps the stored id but replaces its name.
                if (xml.SelectSingleNode("/root/DiagId2") != null)
                {
                    if (xml.SelectSingleNode("/root/DiagId2").InnerText != "")
                    {
                        diag2 = Convert.ToDecimal(xml.SelectSingleNode("/root/DiagId2").InnerText);
                    }
                    else
                    {
                        diag2 = -1;
                    }
                }
                else
                {
                    if (diagnoTemp != null)
                    {
                        diag2 = diagnoTemp.DiagnoseId2;
                    }
                }

                if (xml.SelectSingleNode("/root/DiagName2") != null)
                {
                    diagName2 = xml.SelectSingleNode("/root/DiagName2").InnerText;
                }
                else
                {
                    if (xml.SelectSingleNode("/root/DiagId2") != null)
                    {
                        throw new Exception("DiagName2参数不允许为空！");
                    }
                    else
                    {
                        if (diagnoTemp != null)
                        {
                            diagName2 = diagnoTemp.DiagnoseName2;
                        }
                    }
                }
                // Slot 3 follows the same id rules. Under a non-"1" record type, this payload slot
                // becomes the symptom diagnosis.
                if (xml.SelectSingleNode("/root/DiagId3") != null)
                {
                    if (xml.SelectSingleNode("/root/DiagId3").InnerText != "")
                    {
                        diag3 = Convert.ToDecimal(xml.SelectSingleNode("/root/DiagId3").InnerText);
                    }
                    else
                    {
                        diag3 = -1;
                    }
                }
                else
                {
                    if (diagnoTemp != null)
                    {
                        diag3 = diagnoTemp.DiagnoseId3;
                    }
                }

                if (xml.SelectSingleNode("/root/DiagName3") != null)
                {
                    diagName3 = xml.SelectSingleNode("/root/DiagName3").InnerText;
                }
                else
                {
                    if (xml.SelectSingleNode("/root/DiagId3") != null)
                    {
                        throw new Exception("DiagName3参数不允许为空！");
                    }
                    else
                    {
                        if (diagnoTemp != null)
                        {
                            diagName3 = diagnoTemp.DiagnoseName3;
                        }
                    }
                }
                // Slot 4 follows the same id rules. Under a non-"1" record type, it is stored in
                // record slot 5.
                if (xml.SelectSingleNode("/root/DiagId4") != null)
                {
                    if (xml.SelectSingleNode("/root/DiagId4").InnerText != "")
                    {
                        diag4 = Convert.ToDecimal(xml.SelectSingleNode("/root/DiagId4").InnerText);
                    }
                    else
                    {
                        diag4 = -1;
                    }
                }
                else
                {
                    if (diagnoTemp != null)
                    {
                        diag4 = diagnoTemp.DiagnoseId4;
                    }
                }
                if (xml.SelectSingleNode("/root/DiagName4") != null)
                {
                    diagName4 = xml.SelectSingleNode("/root/DiagName4").InnerText;
                }
                else
                {
                    if (xml.SelectSingleNode("/root/DiagId4") != null)
                    {
                        throw new Exception("DiagName4参数不允许为空！");
                    }
                    else
                    {
                        if (diagnoTemp != null)
                        {
                            diagName4 = diagnoTemp.DiagnoseName4;
                        }
                    }
                }

                // Slot 5 follows the same id rules. Under a non-"1" record type, it is stored in
                // record slot 6.
                if (xml.SelectSingleNode("/root/DiagId5") != null)
                {
                    if (xml.SelectSingleNode("/root/DiagId5").InnerText != "")
                    {
                        diag5 = Convert.ToDecimal(xml.SelectSingleNode("/root/DiagId5").InnerText);
                    }
                    else
                    {
                        diag5 = -1;
                    }
                }
                else
                {
                    if (diagnoTemp != null)
                    {
                        diag5 = diagnoTemp.DiagnoseId5;
                    }
                }

                if (xml.SelectSingleNode("/root/DiagName5") != null)
                {
                    diagName5 = xml.SelectSingleNode("/root/DiagName5").InnerText;
                }
                else
                {
                    if (xml.SelectSingleNode("/root/DiagId5") != null)
                    {
                        throw new Exception("DiagName5参数不允许为空！");
                    }
                    else
                    {
                        if (diagnoTemp != null)
                        {
                            diagName5 = diagnoTemp.DiagnoseName5;
                        }
                    }
                }
                // Slot 6 follows the same id rules. Under a non-"1" record type, it becomes record
                // slot 1.
                if (xml.SelectSingleNode("/root/DiagId6") != null)
                {
                    if (xml.SelectSingleNode("/root/DiagId6").InnerText != "")
                    {
                        diag6 = Convert.ToDecimal(xml.SelectSingleNode("/root/DiagId6").InnerText);
                    }
                    else
                    {
                        diag6 = -1;
                    }
                }
                else
                {
                    if (diagnoTemp != null)
                    {
                        diag6 = diagnoTemp.DiagnoseId6;
                    }
                }

                if (xml.SelectSingleNode("/root/DiagName6") != null)
                {
                    diagName6 = xml.SelectSingleNode("/root/DiagName6").InnerText;
                }
                else
                {
                    if (xml.SelectSingleNode("/root/DiagId6") != null)
                    {
                        throw new Exception("DiagName6参数不允许为空！");
                    }
                    else
                    {
                        if (diagnoTemp != null)
                        {
                            diagName6 = diagnoTemp.DiagnoseName6;
                        }
                    }
                }
                DataSet ds = new DataSet();
                // Works on a copy of the cached disease dictionary so the cache itself is not
                // touched. Only slots whose name is still empty are looked up.
                ds = ZYHISBLLComm.DictCache.GetDictCache(ZYUtilTools.HisDictType.PublicDiseaseDictionary).DataSet.Copy();
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    DataRow[] rows = null;
                    if (diagName1 == "")
                    {
                        // For example, if diag1 is 1001 and DiagName1 arrived empty, the first row
                        // with DIAGNOSIS_ID 1001 supplies the name. When no row matches, the name
                        // stays empty.
                        rows = ds.Tables[0].Select(" DIAGNOSIS_ID= " + diag1);
                        if (rows != null && rows.Length != 0)
                        {
                            diagName1 = rows[0]["DIAGNOSIS_NAME"].ToString();
                        }
                    }
                    if (diagName2 == "")
                    {
                        rows = ds.Tables[0].Select(" DIAGNOSIS_ID= " + diag2);
                        if (rows != null && rows.Length != 0)
                        {
                            diagName2 = rows[0]["DIAGNOSIS_NAME"].ToString();
                        }
                    }
                    if (diagName3 == "")
                    {
                        rows = ds.Tables[0].Select(" DIAGNOSIS_ID= " + diag3);
                        if (rows != null && rows.Length != 0)
                        {
                            diagName3 = rows[0]["DIAGNOSIS_NAME"].ToString();
                        }
                    }
                    if (diagName4 == "")
                    {
                        rows = ds.Tables[0].Select(" DIAGNOSIS_ID= " + diag4);
                        if (rows != null && rows.Length != 0)
                        {
                            diagName4 = rows[0]["DIAGNOSIS_NAME"].ToString();
                        }
                    }
                    if (diagName5 == "")
                    {
                        rows = ds.Tables[0].Select(" DIAGNOSIS_ID= " + diag5);
                        if (rows != null && rows.Length != 0)
                        {
                            diagName5 = rows[0]["DIAGNOSIS_NAME"].ToString();
                        }
                    }
                    if (diagName6 == "")
                    {
                        rows = ds.Tables[0].Select(" DIAGNOSIS_ID= " + diag6);
                        if (rows != null && rows.Length != 0)
                        {
                            diagName6 = rows[0]["DIAGNOSIS_NAME"].ToString();
                        }
                    }
                }
                // The blood pressures are copied as raw text with no numeric check. An absent node
                // leaves an empty string.
                if (xml.SelectSingleNode("/root/SyatolicPressure") != null)
                {
                    SyatolicPressure = xml.SelectSingleNode("/root/SyatolicPressure").InnerText;
                }

                if (xml.SelectSingleNode("/root/DiastolicPressure") != null)
                {
                    DiastolicPressure = xml.SelectSingleNode("/root/DiastolicPressure").InnerText;
                }
                // Each optional field has its own try block, so a bad value falls back to its
                // default without failing the save. For example, a Pulse of "abc" is stored as -1.
                try
                {
                    if (xml.SelectSingleNode("/root/Pulse") != null)
                    {
                        Pulse = Convert.ToInt32(xml.SelectSingleNode("/root/Pulse").InnerText);

                    }
                }
                catch
                {
                    Pulse = -1;
                }

                try
                {
                    if (xml.SelectSingleNode("/root/BloodSugar") != null)
                    {
                        BloodSugar = Convert.ToDecimal(xml.SelectSingleNode("/root/BloodSugar").InnerText);
                    }
                }
                catch
                {
                    BloodSugar = -1;
                }

                try
                {
                    // The payload tags are spelled Temprature and TempratureMax, and those exact
                    // names must be sent for the values to be read.
                    if (xml.SelectSingleNode("/root/Temprature") != null)
                    {
                        Temperature = xml.SelectSingleNode("/root/Temprature").InnerText;
                    }
                }
                catch
                {
                    Temperature = "";
                }

                try
                {
                    if (xml.SelectSingleNode("/root/TempratureMax") != null)
                    {
                        TemperatureMax = xml.SelectSingleNode("/root/TempratureMax").InnerText;
                    }
                }
                catch
                {
                    TemperatureMax = "";
                }


                try
                {
                    // When strExp is "0", only the first ten characters are parsed, which is the
                    // date part of a "yyyy-MM-dd HH:mm:ss" string. Text shorter than ten
                    // characters throws and falls back to the default date.
                    if (xml.SelectSingleNode("/root/SufferDate") != null)
                    {
                        if (strExp == "0")
                        {
                            SufferDate = Convert.ToDateTime(xml.SelectSingleNode("/root/SufferDate").InnerText.Substring(0, 10));
                        }
                        else
                        {
                            SufferDate = Convert.ToDateTime(xml.SelectSingleNode("/root/SufferDate").InnerText);
                        }
                    }
                }
                catch
                {
                    SufferDate = strExp == "0" ? Convert.ToDateTime(hisDataObj.DateTimeNow.ToString("yyyy-MM-dd")) : Convert.ToDateTime(hisDataObj.DateTimeNow.ToString("yyyy-MM-dd HH:mm:ss"));
                }
                try
                {
                    if (xml.SelectSingleNode("/root/FlagPregnancy") != null)
                    {
                        // Only the exact text "1" sets the pregnancy flag. Anything else,
                        // including "true", leaves it false.
                        flagPregnancy = xml.SelectSingleNode("/root/FlagPregnancy").InnerText == "1" ? true : false;
                    }
                }
                catch
                {
                    flagPregnancy = false;
                }

                try
                {
                    if (xml.SelectSingleNode("/root/FlagSerious") != null)
                    {
                        FlagSerious = Convert.ToInt32(xml.SelectSingleNode("/root/FlagSerious").InnerText);
                    }
                }
                catch
                {
                    FlagSerious = 0;
                }
                try
                {
                    if (xml.SelectSingleNode("/root/FlagFirst") != null)
                    {
                        FlagFirst = Convert.ToInt32(xml.SelectSingleNode("/root/FlagFirst").InnerText);
                    }
                }
                catch
                {
                    FlagFirst = 1;
                }

                try
                {
                    if (xml.SelectSingleNode("/root/Symptoms") != null)
                    {
                        Symptoms = xml.SelectSingleNode("/root/Symptoms").InnerText;
                    }
                }
                catch
                {
                    Symptoms = "";
                }
                try
                {
                    if (xml.SelectSingleNode("/root/OutDeal") != null)
                    {
                        OutDeal = xml.SelectSingleNode("/root/OutDeal").InnerText;
                    }
                }
                catch
                {
                    OutDeal = "";
                }

                try
                {
                    if (xml.SelectSingleNode("/root/outDealMemo") != null)
                    {
                        outDealMemo = xml.SelectSingleNode("/root/outDealMemo").InnerText;
                    }
                }
                catch
                {
                    outDealMemo = "";
                }
                try
                {
                    // isTakeCharge is passed on only when the OutDocControlRegisterCharge config
                    // is "1". Otherwise charging is forced off below.
                    if (xml.SelectSingleNode("/root/isTakeCharge") != null)
                    {
                        isTakeCharge = xml.SelectSingleNode("/root/isTakeCharge").InnerText;
                    }
                }
                catch
                {
                    isTakeCharge = "0";
                }

                try
                {
                    // IsCancelCharge goes to the business call as text. The declaration's comment
                    // gives "1" as cancel and "0" as not cancelled.
                    if (xml.SelectSingleNode("/root/IsCancelCharge") != null)
                    {
                        IsCancelCharge = xml.SelectSingleNode("/root/IsCancelCharge").InnerText;
                    }
                }
                catch
                {
                    IsCancelCharge = "0";
                }
                try
                {
                    if (xml.SelectSingleNode("/root/Memo") != null)
                    {
                        Memo = xml.SelectSingleNode("/root/Memo").InnerText;
                    }
                }
                catch
                {
                    Memo = "";
                }
                try
                {
                    if (xml.SelectSingleNode("/root/patWeight") != null)
                    {
                        // A weight that does not parse becomes 0, the same as when no weight is
                        // sent.
                        patWeight = Convert.ToDecimal(xml.SelectSingleNode("/root/patWeight").InnerText);
                    }
                }
                catch
                {
                    patWeight = 0;
                }
                try
                {
                    if (xml.SelectSingleNode("/root/flagEmergency") != null)
                    {
                        // As with pregnancy, only "1" turns the emergency flag on.
                        string tmpFlag = xml.SelectSingleNode("/root/flagEmergency").InnerText;
                        flagEmergency = tmpFlag == "1" ? true : false;
                    }
                }
                catch (Exception)
                {
                    flagEmergency = false;
                }
                try
                {
                    if (xml.SelectSingleNode("/root/EmergencyBTime") != null)
                    {
                     
                         // The emergency start and end times are parsed independently. Nothing
                         // here checks that the end time comes after the start.
                         emergencyBTime = Convert.ToDateTime(xml.SelectSingleNode("/root/EmergencyBTime").InnerText);
                    }
                }
                catch (Exception)
                {
                    emergencyBTime = System.DateTime.Now;
                }
                try
                {
                    if (xml.SelectSingleNode("/root/EmergencyETime") != null)
                    {
                        emergencyETime = Convert.ToDateTime(xml.SelectSingleNode("/root/EmergencyETime").InnerText);
                    }
                }
                catch (Exception)
                {
                    emergencyETime = System.DateTime.Now;
                }
                #endregion
                string sql = "";
                ParamAddOutPatDiagnose paramDiagnose;
                List<decimal> symptomsList;
                string controlRegisterCharge;
                string isCanCancelOrUpdateRegisterClassCharge;
                diagnoseExist = diagnoTemp == null ? "0" : "1";
                // For a new record, every diagnosis field is written. This includes the Chinese,
                // Western and symptom fields, which the "1" branch clears to -1 and empty names.
                if (diagnoTemp == null)
                {
                    diagnoTemp = new ZYHISModel.OutPatDiagnose();
                    if (DiagnoseTypeJC == "1")
                    {
                        diagnoTemp.DiagnoseId1 = diag1;
                        diagnoTemp.DiagnoseId2 = diag2;
                        diagnoTemp.DiagnoseId3 = diag3;
                        diagnoTemp.DiagnoseId4 = diag4;
                        diagnoTemp.DiagnoseId5 = diag5;
                        diagnoTemp.DiagnoseId6 = diag6;
                        diagnoTemp.DiagnoseName1 = diagName1;
                        diagnoTemp.DiagnoseName2 = diagName2;
                        diagnoTemp.DiagnoseName3 = diagName3;
                        diagnoTemp.DiagnoseName4 = diagName4;
                        diagnoTemp.DiagnoseName5 = diagName5;
                        diagnoTemp.DiagnoseName6 = diagName6;
                        diagnoTemp.DiagnoseIdChinMed = -1;
                        diagnoTemp.DiagnoseNameChinMed = "";
                        diagnoTemp.DiagnoseIdWestMed = -1;
                        diagnoTemp.DiagnoseNameWestMed = "";
                        diagnoTemp.DiagnoseIdSymptom = -1;
                        diagnoTemp.DiagnoseNameSymptom = "";
                    }
                    else
                    {
                        // Non-"1" mapping: payload slot 1 goes to ChinMed, 2 to WestMed, 3 to
                        // Symptom, 4 to record slot 5, 5 to record slot 6, and 6 to record slot 1.
                        // Record slots 2 to 4 are cleared. For example, DiagId1=10 with DiagId6=60
                        // gives DiagnoseIdChinMed 10 and DiagnoseId1 60.
                        diagnoTemp.DiagnoseId1 = diag6;
                        diagnoTemp.DiagnoseId2 = -1;
                        diagnoTemp.DiagnoseId3 = -1;
                        diagnoTemp.DiagnoseId4 = -1;
                        diagnoTemp.DiagnoseId5 = diag4;
                        diagnoTemp.DiagnoseId6 = diag5;
                        diagnoTemp.DiagnoseName1 = diagName6;
                        diagnoTemp.DiagnoseName2 = "";
                        diagnoTemp.DiagnoseName3 = "";
                        diagnoTemp.DiagnoseName4 = "";
                        diagnoTemp.DiagnoseName5 = diagName4;
                        diagnoTemp.DiagnoseName6 = diagName5;
                        diagnoTemp.DiagnoseIdChinMed = diag1;
                        diagnoTemp.DiagnoseNameChinMed = diagName1;
                        diagnoTemp.DiagnoseIdWestMed = diag2;
                        diagnoTemp.DiagnoseNameWestMed = diagName2;
                        diagnoTemp.DiagnoseIdSymptom = diag3;
                        diagnoTemp.DiagnoseNameSymptom = diagName3;
                    }
                    // SufferData is set only on a new record. When modifying, the stored visit
                    // date is kept and the SufferDate sent in the payload is not applied.
                    diagnoTemp.SufferData = SufferDate;
                }
                else
                {
                    // When modifying, each branch writes only its own fields. Type "1" leaves the
                    // Chinese, Western and symptom fields as stored, and the other type leaves
                    // record slots 2 to 4 as stored.
                    if (DiagnoseTypeJC == "1")
                    {
                        diagnoTemp.DiagnoseId1 = diag1;
                        diagnoTemp.DiagnoseId2 = diag2;
                        diagnoTemp.DiagnoseId3 = diag3;
                        diagnoTemp.DiagnoseId4 = diag4;
                        diagnoTemp.DiagnoseId5 = diag5;
                        diagnoTemp.DiagnoseId6 = diag6;
                        diagnoTemp.DiagnoseName1 = diagName1;
                        diagnoTemp.DiagnoseName2 = diagName2;
                        diagnoTemp.DiagnoseName3 = diagName3;
                        diagnoTemp.DiagnoseName4 = diagName4;
                        diagnoTemp.DiagnoseName5 = diagName5;
                        diagnoTemp.DiagnoseName6 = diagName6;
                    }
                    else
                    {
                        diagnoTemp.DiagnoseId1 = diag6;
                        diagnoTemp.DiagnoseId5 = diag4;
                        diagnoTemp.DiagnoseId6 = diag5;
                        diagnoTemp.DiagnoseName1 = diagName6;
                        diagnoTemp.DiagnoseName5 = diagName4;
                        diagnoTemp.DiagnoseName6 = diagName5;
                        diagnoTemp.DiagnoseIdChinMed = diag1;
                        diagnoTemp.DiagnoseNameChinMed = diagName1;
                        diagnoTemp.DiagnoseIdWestMed = diag2;
                        diagnoTemp.DiagnoseNameWestMed = diagName2;
                        diagnoTemp.DiagnoseIdSymptom = diag3;
                        diagnoTemp.DiagnoseNameSymptom = diagName3;
                    }
                }
                if (diagnoseExist == "0")
                {
                    // Register, doctor, diagnosis time, doctor name and hospital are written only
                    // when creating. An existing record keeps its original owner and time.
                    diagnoTemp.RegisterId = RegisterId;
                    diagnoTemp.DocRegisterId = DocRegisterId;
                    diagnoTemp.DocId = DocSysId;
                    diagnoTemp.DiagnoseTime = Convert.ToDateTime(hisDataObj.DateTimeNow.ToString("yyyy-MM-dd HH:mm:ss"));
                    diagnoTemp.DocName = ((ZYHISModel.User)sysuser).UserName;
                    diagnoTemp.HospitalId = hisDataObj.HospitalId;
                }
                else
                {
                    // An existing record with no valid doctor-register id (0 or -1) gets the
                    // caller's DocRegisterId. A valid stored id is never replaced.
                    if (diagnoTemp.DocRegisterId == 0 || diagnoTemp.DocRegisterId == -1)
                    {
                        diagnoTemp.DocRegisterId = DocRegisterId;
                    }
                }
                // The vital signs, memo, weight and emergency data are overwritten on every save,
                // including modifications. An absent node therefore resets a stored value to its
                // default, for example Pulse back to -1.
                diagnoTemp.Temperature = Temperature;
                diagnoTemp.TemperatureMax = TemperatureMax;
                diagnoTemp.SyatolicPressure = SyatolicPressure;
                diagnoTemp.DiastolicPressure = DiastolicPressure;
                diagnoTemp.FlagPregnancy = flagPregnancy;
                diagnoTemp.BloodSugar = BloodSugar;
                diagnoTemp.Pulse = Pulse;
                diagnoTemp.Memo = Memo;
                diagnoTemp.PatWeight = patWeight;
                diagnoTemp.flagEmergency = flagEmergency;
                diagnoTemp.EmergencyBTime = emergencyBTime;
                diagnoTemp.EmergencyETime = emergencyETime;
                paramDiagnose = new ParamAddOutPatDiagnose();
                paramDiagnose.OutPatId = OutPatId;
                paramDiagnose.OutPatDiagnoseModel = diagnoTemp;
                paramDiagnose.FlagFirst = FlagFirst;
                paramDiagnose.FlagSerious = FlagSerious;
                paramDiagnose.IsCancelCharge = IsCancelCharge;
                // Symptoms is a comma-separated list of "id_text" entries, and only the part
                // before the first underscore is parsed. "12_x,15_y" gives [12, 15]. Because this
                // sits outside the tolerant try blocks, a non-numeric id fails the whole save. An
                // empty Symptoms leaves paramDiagnose.Symptoms unset.
                symptomsList = new List<decimal>();
                if (Symptoms != "")
                {
                    string[] symptomArr = Symptoms.Split(new char[] { ',' });
                    for (int k = 0; k < symptomArr.Length; k++)
                    {
                        symptomsList.Add(Convert.ToDecimal(symptomArr[k].Split(new char[] { '_' })[0]));
                    }
                    paramDiagnose.Symptoms = symptomsList;
                }
                if (OutDeal != "")
                {
                    // OutDeal uses the same "id_text" form but carries a single id. Its numeric
                    // prefix must parse as an integer.
                    paramDiagnose.outDealId = Convert.ToInt32(OutDeal.Split(new char[] { '_' })[0]);
                }
                paramDiagnose.OutDealMemo = outDealMemo;
                // The charge flag comes from the payload only when OutDocControlRegisterCharge is
                // exactly "1". Any other config value, including empty, disables charging.
                controlRegisterCharge = ZYHISBLLComm.ConfigContent.GetConfigValue("OutDocControlRegisterCharge");
                if (controlRegisterCharge == "1")
                {
                    paramDiagnose.IsCharge = isTakeCharge == "1";
                }
                else
                {
                    paramDiagnose.IsCharge = false;
                }
                paramDiagnose.RegisterClassId = RegisterClassId1;
                isCanCancelOrUpdateRegisterClassCharge = ZYHISBLLComm.ConfigMZYSZ.GetConfigValueForValue("Register", "IsCanCancelOrUpdateRegisterClassCharge");
                paramDiagnose.IsCanCancelOrUpdateRegisterClassCharge = isCanCancelOrUpdateRegisterClassCharge;
                if (diagnoseExist == "0")
                {
                    // Both the add and modify calls return an empty string on success, and any
                    // other text becomes the error message. The returned SQL string is not used
                    // afterwards.
                    result = diagnos.AddOutPatDiagnose(paramDiagnose, ref sql);
                }
                else
                {
                    ZYHISDAL.Out.IOutPatDiagnoseDAL outPatDiagnoseDAL = ZYHISDAL.ClassBuilder.GetInstance().GetClass<ZYHISDAL.Out.IOutPatDiagnoseDAL>();
                    ZYHISModel.OutPatDiagnose outPatDiagnoseModel = outPatDiagnoseDAL.SelectOutPatDiagnoseByRegisterId(RegisterId, hisDataObj.UserSysId);
                    if (outPatDiagnoseModel == null || outPatDiagnoseModel.DiagnoseName1 == "")
                    {
                        diagnoseExist = "0";
                    }
                    result = diagnos.ModiOutPatDiagnose(paramDiagnose, ref sql);
                }
                if (result != "")
                {
                    des = result;
                }
                // Reached only when nothing threw, so queued work is executed even when result
                // carried a message. In that case the caller still receives flag "0".
                transfer.ExecuteAll();
            }
            catch (Exception err)
            {
                // Marks the transfer as failed and rolls it back before recording the message. The
                // error is also logged under the LABService.svc source with this method's label.
                transfer.LastOperationSuccess = false;
                transfer.RollbackTran();
                des = err.Message;
                ZYHISDAL.ErrorLog.AddErrorLog("LABService.svc", err.Message, "LabBll.cs>LABOutSaveDiagnos");
            }

            // Success is judged only by des being empty. Every failure path, thrown or returned,
            // is reported as flag "0" with its text.
            flag = (des == "") ? "1" : "0";
            return getReturnXmlStr(flag, ext, des, "");
        }

        #endregion

        #endregion

        #region 医生工作站医嘱/处方接口

        #region 医嘱/处方签名

        /// <summary>
        /// 医嘱/处方签名,仅保留处方
        /// </summary>
        /// <param name="UserSysId">医生的系统账号Id</param>
        /// <param name="OutPatId">患者的门诊Id</param>
        /// <param name="PresCode">处方号</param> 
        /// <param name="PrescriptionType">处方类型</param>
        /// <param name="InValue">挂号记录Id 或者医生挂号记录Id</param>
        /// <returns>成功保存医嘱/处方信息</returns>
        public string LABOutOrdersSign(string UserSysId, decimal OutPatId, string PresCode, string PrescriptionType, string InValue)
        {
            // RegisterId and DocRegisterId stay -1 when InValue does not supply them.
            // CheckBeforSignPrescription defaults to "0".
            string flag = "0";
            string des = "";
            string ext = "";
            decimal RegisterId = -1;
            decimal DocRegisterId = -1;
            string CheckBeforSignPrescription = "0";
            string result = "";
            try
            {
                //统一hisDataObj值
                if (hisDataObj == null)
                {
                    hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = UserSysId;            
                ZYHISModel.SystemUser sysuser = GetSysUser(UserSysId);
                if (sysuser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (sysuser.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                hisDataObj.HospitalId = sysuser.HospitalId;
                hisDataObj.DeptId = sysuser.DeptId;
                // Unlike the other methods, signing also attaches the whole user model to
                // hisDataObj before FaceOutPrescription is built from it.
                hisDataObj.SystemUser = sysuser;
                // InValue is optional XML whose values sit under a data element. decimal.Parse
                // throws on empty or non-numeric ids, and the message is returned as des.
                if (!string.IsNullOrEmpty(InValue))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(InValue);
                    if (GetXmlNode(doc, "data", "RegisterId") != null)
                    {                      
                        RegisterId = decimal.Parse(GetXmlNodeValue(doc, "data", "RegisterId"));
                    }
                    if (GetXmlNode(doc, "data", "DocRegisterId") != null)
                    {
                        DocRegisterId = decimal.Parse(GetXmlNodeValue(doc, "data", "DocRegisterId"));
                    }
                    if (GetXmlNode(doc, "data", "CheckBeforSignPrescription") != null)
                    {
                        CheckBeforSignPrescription = GetXmlNodeValue(doc, "data", "CheckBeforSignPrescription").ToString();
                    }
                }
                FaceOutPrescription iot = new ZYHISBLLComm.FaceOutPrescription(hisDataObj);
                string message = "";
                // Codes "0", "1" and "2" are translated to the prescription-type labels used by
                // the signing call. Any other value is passed through unchanged.
                switch (PrescriptionType)
                {
                    case "0":
                        PrescriptionType = "西药处方";
                        break;
                    case "1":
                        PrescriptionType = "中药处方";
                        break;
                    case "2":
                        PrescriptionType = "医疗医嘱";
                        break;
                    default:
                        break;
                }
                string realPresCode = "";
                string[] HisPresCode = new string[2];
                // The pre-sign step runs first. A non-empty return is treated as an error message,
                // and signing is skipped entirely.
                realPresCode = iot.ProcessSpBeforeSign(OutPatId, PresCode, ref HisPresCode);
                if (realPresCode == "")
                {
                    List<decimal> AutoHangList = new List<decimal>();
                    // Signing returns an empty string on success, and any text becomes des. The
                    // message, hang-list and trailing fixed arguments are filled or fixed here,
                    // and none of them reach the reply.
                    realPresCode = iot.PrescriptionSign(OutPatId, RegisterId, PresCode, PrescriptionType, ref message, CheckBeforSignPrescription, DocRegisterId, ref AutoHangList, "0", "0", false);                  
                }
                if (realPresCode != "")
                {
                    des = realPresCode;
                }
            }
            catch (Exception er)
            {
                des = er.Message;
            }
            flag = (des == "") ? "1" : "0";
            return getReturnXmlStr(flag, ext, des, result);

        }

        #endregion


        #region  医嘱/处方取消 医嘱和处方是一样的取消

        /// <summary>
        /// 医嘱/处方取消 医嘱和处方是一样的取消
        /// </summary>
        /// <param name="UserSysId">医生的系统账号Id</param>
        /// <param name="OutPatId">患者的门诊Id</param>
        /// <param name="OrderIdStr">医嘱Id，以逗号分隔</param> 
        /// <param name="InValue">挂号记录Id</param>
        /// <returns>成功保存医嘱/处方信息</returns>
        public string LABOutOrdersCancel(string UserSysId, decimal OutPatId, string OrderIdStr, string InValue)
        {
            string flag = "0";
            string des = "";
            string ext = "";
            string result = "";
            try
            {
                //统一hisDataObj值
                if (hisDataObj == null)
                {
                    hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = UserSysId;            
                ZYHISModel.SystemUser sysuser = GetSysUser(UserSysId);
                if (sysuser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (sysuser.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                // An empty or null id list is rejected before any business object is created.
                if (string.IsNullOrEmpty(OrderIdStr))
                {
                    throw new Exception("没有要取消的医嘱信息！");
                }
                // Ids are comma-separated decimals. An empty entry such as the middle of "1,,2",
                // or any non-numeric entry, makes Convert.ToDecimal throw, so nothing is stopped.
                string[] orderIds = OrderIdStr.Split(new char[] { ',' });
                IList<decimal> fMainOrderId = new List<decimal>();
                for (int i = 0; i < orderIds.Length; i++)
                {
                    fMainOrderId.Add(Convert.ToDecimal(orderIds[i]));
                }
                bool success = false;
                string errinfo = "";
                FaceMainOrder mainorder = new ZYHISBLLComm.FaceMainOrder(hisDataObj);
                // The stop call reports success as a bool. On failure the fixed message below is
                // returned, and errinfo is not copied into the reply.
                success = mainorder.MainOrderStopByDoc(OutPatId, fMainOrderId, ref errinfo);
                if (success == false)
                {
                    des = "医嘱取消失败！";
                }
            }
            catch (Exception ex)
            {
                des = ex.Message;
            }
            flag = (des == "") ? "1" : "0";
            return getReturnXmlStr(flag, ext, des, result);

        }


        /// <summary>
        /// Deletes main orders by a comma-separated id list for a patient and card. It blocks the
        /// deletion if any order was billed by another department, unless configuration allows
        /// cross-department handling, and reports the result in the same flag and des reply format.
        /// </summary>
        public string LABOutOrdersDel(string UserSysId, decimal OutPatId, decimal OutCardId, string OrderIdStr)
        {
            string flag = "0";
            string des = "";
            string ext = "";
            string result = "";
            try
            {
                //统一hisDataObj值
                if (hisDataObj == null)
                {
                    hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = UserSysId;            
                ZYHISModel.SystemUser sysuser = GetSysUser(UserSysId);
                if (sysuser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (sysuser.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                if (string.IsNullOrEmpty(OrderIdStr))
                {
                    throw new Exception("没有要删除的医嘱信息！");
                }
                string[] orderIds = OrderIdStr.Split(new char[] { ',' });
                IList<decimal> fMainOrderId = new List<decimal>();
                for (int i = 0; i < orderIds.Length; i++)
                {
                    fMainOrderId.Add(Convert.ToDecimal(orderIds[i]));
                }

                // Two-level config: the IsCanHandleOtherDeptOrder value is read only when
                // ConfigOpen is "1". Empty values count as "0", so with the config absent the
                // department check is enforced.
                string MzDocOrderHandleOtherDeptOrderConfigOpen = ZYHISBLLComm.ConfigMZYSZ.GetConfigValueForValue("MzDocOrderHandleOtherDeptOrder", "ConfigOpen");
                if (MzDocOrderHandleOtherDeptOrderConfigOpen == "")
                {
                    MzDocOrderHandleOtherDeptOrderConfigOpen = "0";
                }

                string MzDocOrderHandleOtherDeptOrderIsCanHandleOtherDeptOrder = "0";
                if (MzDocOrderHandleOtherDeptOrderConfigOpen == "1")
                {
                    //启用参数
                    MzDocOrderHandleOtherDeptOrderIsCanHandleOtherDeptOrder = ZYHISBLLComm.ConfigMZYSZ.GetConfigValueForValue("MzDocOrderHandleOtherDeptOrder", "IsCanHandleOtherDeptOrder");
                    if (MzDocOrderHandleOtherDeptOrderIsCanHandleOtherDeptOrder == "")
                    {
                        MzDocOrderHandleOtherDeptOrderIsCanHandleOtherDeptOrder = "0";
                    }
                }
                bool success = false;
                bool hasDeleteOtherDeptOrder = false;
                FaceMainOrder mainorder = new ZYHISBLLComm.FaceMainOrder(hisDataObj);

                // The department check runs only when the resolved value is exactly "0". Any other
                // configured value, not just "1", skips it.
                if (MzDocOrderHandleOtherDeptOrderIsCanHandleOtherDeptOrder == "0")    //不允许处理其他科室医嘱医生
                {
                    ZYHISDAL.Order.IMainOrderDAL mainOrderDAL = GetDALInstance<ZYHISDAL.Order.IMainOrderDAL>();
                    // Loads the selected orders and compares each row's BILL_DEPT_ID as text with
                    // the doctor's DeptId. One mismatch aborts before anything is deleted.
                    DataSet otherMainOrdersDs = mainOrderDAL.SelectMainOrdersDsByMainOrderid(OutPatId, OrderIdStr);
                    if (otherMainOrdersDs != null && otherMainOrdersDs.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow r in otherMainOrdersDs.Tables[0].Rows)
                        {
                            if (r["BILL_DEPT_ID"].ToString() != sysuser.DeptId)
                            {
                                hasDeleteOtherDeptOrder = true;
                                break;
                            }
                        }
                    }
                    if (hasDeleteOtherDeptOrder)
                    {
                        throw new Exception("不能删除其他科室医嘱！");
                    }
                }
                // Deletion happens only after the department check passes. A false return becomes
                // a fixed failure message.
                success = mainorder.DropMainOrdersById(OutPatId, OutCardId, fMainOrderId);
                if (success == false)
                {
                    des = "医嘱删除失败！";
                }


            }
            catch (Exception ex)
            {
                des = ex.Message;
            }

            flag = (des == "") ? "1" : "0";
            return getReturnXmlStr(flag, ext, des, result);

        }



        #endregion

        #region   取消处方
        /// <summary>
        /// 取消处方
        /// </summary>
        /// <param name="UserSysId">医生的系统账号Id</param>
        /// <param name="OutPatId">患者的门诊Id</param>
        /// <param name="PresCode">处方Id</param> 
        /// <param name="InValue">挂号记录Id</param>
        /// <returns>成功取消处方</returns>
        public string LABOutPrescriptionCancel(string UserSysId, decimal OutPatId, string PresCode, string InValue)
        {

            string flag = "0";
            string des = "";
            string ext = "";
            string result = "";
            try
            {
                //统一hisDataObj值
                if (hisDataObj == null)
                {
                    hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = UserSysId;            
                ZYHISModel.SystemUser sysuser = GetSysUser(UserSysId);
                if (sysuser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (sysuser.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                // An empty prescription code is rejected before the business call.
                if (string.IsNullOrEmpty(PresCode))
                {
                    throw new Exception("没有要取消的处方信息！");
                }
                string errinfo = "";
                FaceOutPrescription outpresc = new FaceOutPrescription(hisDataObj);
                // Returns an empty string on success. Any text is appended to a fixed prefix, so
                // the caller sees both the prefix and the detail.
                errinfo = outpresc.PrescriptionStopByDoc(OutPatId, PresCode);
                if (errinfo != "")
                {
                    des = "处方取消失败！" + errinfo;
                }
            }
            catch (Exception ex)
            {
                des = ex.Message;
            }
            flag = (des == "") ? "1" : "0";
            return getReturnXmlStr(flag, ext, des, result);

        }

        #endregion

        #region 回更处方状态
        /// <summary>
        ///回更处方状态
        /// </summary>
        /// <param name="PresCode">处方编号</param>
        /// <param name="NewStatus">新的处方状态</param>
        /// <returns></returns>
        public string LABUpdateOutPresInfoStatus(string PresCode, int NewStatus)
        {
            // This is the only method here that does not load or check a user account. It works
            // with whatever user fields hisDataObj already holds from earlier calls on this
            // instance.
            string flag = "0";
            string des = "";
            string ext = "";
            string result = "";
            try
            {
                //统一hisDataObj值
                if (hisDataObj == null)
                {
                    hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                if (string.IsNullOrEmpty(PresCode))
                {
                    throw new Exception("没有要回更的处方信息！");
                }
                string errinfo = "";
                FaceOutPrescription outpresc = new FaceOutPrescription(hisDataObj);
                // NewStatus is passed through without range checks. A non-empty return is prefixed
                // and reported as the failure reason.
                errinfo = outpresc.UpdateOutPresInfoStatus(PresCode, NewStatus);
                if (errinfo != "")
                {
                    des = "处方状态回更失败！" + errinfo;
                }
            }
            catch (Exception ex)
            {
                des = ex.Message;
            }
            flag = (des == "") ? "1" : "0";
            return getReturnXmlStr(flag, ext, des, result);
        }
        #endregion

        #endregion
    }
}

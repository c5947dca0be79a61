/*
 * Serves the hospital system's standard web-service calls: looking up outpatients and inpatients,
 * creating and reissuing cards, registration, card-account recharge and refund, clinic cash
 * payment, insurance settlement records, inpatient prepayments, invoice revocation and bank-side
 * logs. Nearly every public method takes a WebServiceXmlFormEntity, calls GetHisDataObj to build
 * and cache the operator context in the inherited hisDataObj, then delegates to DAL objects from
 * ClassBuilder or GetDALInstance or to business classes such as FaceCash, OutPatBL and FaceIn.
 * GetOutPatInfo is the shared patient resolver reused by registration, recharge, payment and
 * prescription queries. Several methods write results back into the form (CardType, PatInHosCode,
 * outPat, patAccount, invoiceMainIds, OutPrepayId), so later calls on the same form can depend on
 * earlier ones. Writing methods queue work on a ZYUtilTools.Transfer and either commit it with
 * ExecuteAll or discard it with RollbackTran.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using ZYHISBLLComm;
using ZYHISBLLComm.Out;
using ZYHISBLLMZSK;
using ZYHISBLLMZSK.Charge.OutCharge;
using ZYHISBLLZYGL;
using ZYHISDAL;
using ZYHISDAL.ReimInterface;
using ZYHISModel;
using ZYHISModel.DICT;
using ZYHISModel.OUT;
using ZYUtilTools;

namespace HISWebService
{
    /// <summary>
    /// Because hisDataObj is cached on the instance after the first GetHisDataObj call, one
    /// instance carries a single operator's hospital, department and user for its whole life;
    /// methods that never call GetHisDataObj, such as GetInvocieDeaByInvoiceIdList and
    /// QueryPatPrepayRecordsDea, use whatever context an earlier call left on the instance, or
    /// none.
    /// </summary>
    public class StandardInterfaceEntity : AbstractBLL, StandardInterface
    {
        /// <summary>
        /// 获取门诊病人信息
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public OutPAT GetOutPatInfo(WebServiceXmlFormEntity xmlForm)
        {
            // Resolves the patient in up to three steps: by card code when OutPatCode is
            // non-empty, otherwise by outPatId when it is not -1, and finally by ID card number
            // when nothing was found and the code is empty. A non-empty code therefore blocks both
            // fallbacks even if the card lookup returns null. Unlike most methods here it does not
            // call GetHisDataObj.
            ZYHISDAL.Out.IOutPatDAL dalOutpat = ClassBuilder.GetInstance().GetClass<ZYHISDAL.Out.IOutPatDAL>();
            OutPAT outPatModel = null;

            //输入就诊卡号当有就诊卡号传入
            if (xmlForm.OutPatCode != "")
            {
                // The card type is inferred from the code's length alone: a 12-character code
                // selects rows whose CARD_LENGTH is 12, and when several card types share that
                // length the first row returned wins.
                DataTable dt = DictCache.GetDictCache(HisDictType.HIS_DICT_OUT_CARD_TYPE).Copy();
                DataRow[] drsCurLen = dt.Select("CARD_LENGTH=" + xmlForm.OutPatCode.Length);
                if (drsCurLen.Length == 0)
                {
                    // An unknown code length fails the whole call with this exception instead of
                    // returning null.
                    throw new Exception("未配置相应卡长度的卡类型");
                }
                // The inferred type is written back onto the form; GetOutCard and the card checks
                // in the patient-creation methods read xmlForm.CardType, so this lookup sets the
                // value they use when they run on the same form afterwards.
                xmlForm.CardType = Convert.ToInt32(drsCurLen[0]["CARD_TYPE_ID"]);
                outPatModel = dalOutpat.SelectOutPatByOPCode(xmlForm.OutPatCode, xmlForm.CardType);
            }

            //输出就诊号标识  为有就诊 id时
            if (xmlForm.OutPatCode == "" && xmlForm.outPatId != -1)
            {
                // -1 is the form's marker for an absent outpatient id; this lookup only runs when
                // no card code was supplied.
                outPatModel = dalOutpat.SelectOutPatByOPID(xmlForm.outPatId);

            }
            //使用身份证号查询患者信息
            if (outPatModel == null && xmlForm.OutPatCode == "" && xmlForm.idCardNo != "")
            {
                // Last-resort lookup by ID card number; only the first returned row is used, so if
                // several patient records share the number, the one the query returns first is
                // chosen.
                DataSet ds = dalOutpat.SelectOutPatInfoByCardId(xmlForm.idCardNo);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    DataRow dr = ds.Tables[0].Rows[0];
                    // The row is mapped by hand into a fresh OutPAT. The Convert.To calls throw on
                    // DBNull, so a missing birth date, sex, account or any other converted column
                    // makes the lookup throw rather than return a partial patient, while the
                    // ToString() columns turn DBNull into an empty string.
                    outPatModel = new OutPAT();
                    outPatModel.OutPatId = Convert.ToDecimal(dr["OUT_PAT_ID"]);
                    outPatModel.OutCardId = Convert.ToDecimal(dr["OUT_CARD_ID"]);
                    outPatModel.OutPatCode = dr["OUT_PAT_CODE"].ToString(); ;
                    outPatModel.PatName = dr["OUT_PAT_NAME"].ToString();
                    outPatModel.Sex = Convert.ToInt32(dr["SEX"]);
                    outPatModel.Birthdate = Convert.ToDateTime(dr["BIRTHDATE"]);
                    outPatModel.InputCode = dr["INPUT_CODE"].ToString();
                    outPatModel.FullCode = dr["FULL_CODE"].ToString();
                    outPatModel.ChargeClassId = Convert.ToInt32(dr["CHARGE_CLASS_ID"]);
                    outPatModel.ProfessionId = Convert.ToInt32(dr["PROFESSION_ID"]);
                    outPatModel.IsInvalid = Convert.ToBoolean(dr["FLAG_INVALID"]);
                    outPatModel.AddressId = Convert.ToInt32(dr["ADDRESS_ID"]);
                    outPatModel.CompanyId = Convert.ToInt32(dr["COMPANY_ID"]);
                    outPatModel.Postcode = dr["POSTCODE"].ToString();
                    outPatModel.Telphone = dr["TELPHONE"].ToString();
                    outPatModel.HomeTel = dr["HOME_TEL"].ToString();
                    outPatModel.PatIdcard = dr["PAT_IDCARD"].ToString();
                    outPatModel.CountryId = dr["COUNTRY_ID"].ToString();
                    outPatModel.ProvinceId = dr["PROVINCE_ID"].ToString();
                    outPatModel.CityId = dr["CITY_ID"].ToString();
                    outPatModel.TownId = dr["TOWN_ID"].ToString();
                    outPatModel.NativePlaceId = Convert.ToDecimal(dr["NATIVE_PLACE_ID"]);
                    outPatModel.NationId = Convert.ToInt32(dr["NATION_ID"]);
                    outPatModel.SexName = dr["SEX_NAME"].ToString();
                    outPatModel.ChargeClassName = dr["CHARGE_CLASS_NAME"].ToString();
                    outPatModel.ProfessionName = dr["PROFESSION_NAME"].ToString();
                    outPatModel.AddressName = dr["ADDRESS_NAME"].ToString();
                    outPatModel.CompanyName = dr["COMPANY_NAME"].ToString();
                    outPatModel.CountryName = dr["COUNTRY_NAME"].ToString();
                    outPatModel.ProvinceName = dr["PROVINCE_NAME"].ToString();
                    outPatModel.CityName = dr["CITY_NAME"].ToString();
                    outPatModel.TownName = dr["TOWN_NAME"].ToString();
                    outPatModel.NativePlaceName = dr["NATIVE_PLACE_NAME"].ToString();
                    outPatModel.NationName = dr["NATION_NAME"].ToString();
                    // PAT_ACCOUNT_ID and MANAGE_TYPE go through ToString() first, so a DBNull
                    // becomes an empty string, which Convert.ToDecimal and Convert.ToInt32 then
                    // reject with a FormatException.
                    outPatModel.PatAccountId = Convert.ToDecimal(dr["PAT_ACCOUNT_ID"].ToString());
                    outPatModel.ManageType = Convert.ToInt32(dr["MANAGE_TYPE"].ToString());
                    outPatModel.CreateTime = Convert.ToDateTime(dr["CREATE_TIME"]);
                    outPatModel.NetWorkingPatClassId = Convert.ToInt32(dr["NETWORKING_PAT_CLASS_ID"]);
                    outPatModel.PatTypeId = Convert.ToInt32(dr["PAT_TYPE_ID"]);
                    outPatModel.PatContacts = dr["PAT_CONTACTS"].ToString();
                }
            }
            // Null when none of the three lookups matched; a patient found by card or id is
            // returned as the DAL built it.
            return outPatModel;
        }

        /// <summary>
        /// 获取卡片信息
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public OutCards GetOutCard(WebServiceXmlFormEntity xmlForm)
        {

            // An empty card code returns null without touching the database.
            if (xmlForm.OutPatCode == "")
                return null;
            ZYHISDAL.Out.IOutCardsDAL dalOutCards = ClassBuilder.GetInstance().GetClass<ZYHISDAL.Out.IOutCardsDAL>();
            // CardType is taken from the form as it stands; it is filled in only if GetOutPatInfo
            // already ran on this form or the caller set it.
            OutCards outCardsModel = dalOutCards.SelectOutCards(xmlForm.OutPatCode, xmlForm.CardType, 0);
            return outCardsModel;
        }

        /// <summary>
        /// 获取门诊病人账户信息
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public ZYHISModel.COMM.PatAccount GetPatAccount(WebServiceXmlFormEntity xmlForm)
        {
            // Ensures the operator context exists before PatAccountBL is built with it; the
            // account is looked up by outPatId only, so the card fields of the form are not
            // consulted.
            GetHisDataObj(xmlForm);
            ZYHISBLLComm.CardPayment.PatAccountBL patAccountBLL = new ZYHISBLLComm.CardPayment.PatAccountBL(hisDataObj);
            ZYHISModel.COMM.PatAccount patAccount = patAccountBLL.GetPatAccount(xmlForm.outPatId);
            return patAccount;
        }

        /// <summary>
        /// 获取住院患者信息
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public DataSet GetPatInHosInfo(WebServiceXmlFormEntity xmlForm)
        {
            // Returns the inpatient record set either directly from PatInHosCode or, when that is
            // empty, by first resolving the outpatient through GetOutPatInfo and mapping that
            // patient to an inpatient code in the operator's hospital; ds stays null when neither
            // path yields a code.
            GetHisDataObj(xmlForm);
            DataSet ds = null;
            ZYHISDAL.In.IInPatsDAL dalInPats = ClassBuilder.GetInstance().GetClass<ZYHISDAL.In.IInPatsDAL>();
            if (xmlForm.PatInHosCode != "")
            {
                // An empty IsShowSingleDisease setting is passed as "0"; any other value, such as
                // "1" or "2", is passed through unchanged.
                string singleDisease = ConfigHsz.GetConfigValueForValue("BedListPageSetting", "IsShowSingleDisease") == "" ? "0" : ConfigHsz.GetConfigValueForValue("BedListPageSetting", "IsShowSingleDisease");
                // Normalised to exactly "1" or "0": only the literal "1" enables it, and any other
                // value, including empty, becomes "0".
                string PatTypeIdFromOutPats = ConfigIn.GetConfigValueForValue("InHospitalConfig", "IsPatTypeIdFromOutPats") == "1" ? "1" : "0";
                ds = dalInPats.SelectPatInfo(xmlForm.PatInHosCode, hisDataObj.HospitalId, singleDisease, PatTypeIdFromOutPats, -1);
            }
            else
            {
                OutPAT outPatmode = GetOutPatInfo(xmlForm);
                string patInHosCode = "";
                if (outPatmode != null)
                {
                    // Maps the outpatient id to an inpatient code within the operator's hospital.
                    patInHosCode = dalInPats.SelectInPatHospitalCodeByOutPatId(outPatmode.OutPatId, hisDataObj.HospitalId);
                    // The code found here is stored in xmlForm.PatInHosCode, so a second call with
                    // the same form takes the direct branch above.
                    xmlForm.PatInHosCode = patInHosCode;
                }
                // When the outpatient could not be resolved, patInHosCode stays empty and the
                // method returns null.
                if (patInHosCode != "")
                {
                    string singleDisease = ConfigHsz.GetConfigValueForValue("BedListPageSetting", "IsShowSingleDisease") == "" ? "0" : ConfigHsz.GetConfigValueForValue("BedListPageSetting", "IsShowSingleDisease");
                    string PatTypeIdFromOutPats = ConfigIn.GetConfigValueForValue("InHospitalConfig", "IsPatTypeIdFromOutPats") == "1" ? "1" : "0";
                    ds = dalInPats.SelectPatInfo(patInHosCode, hisDataObj.HospitalId, singleDisease, PatTypeIdFromOutPats, -1);
                }
            }
            return ds;
        }

        /// <summary>
        /// 新建门诊患者时 使用身份证验证患者
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public DataSet CheckIdCardNo(WebServiceXmlFormEntity xmlForm)
        {
            // Delegates the duplicate check to OutPatBL.NewPatCheckIdNo using xmlForm.idCardNo;
            // AddOutPatient treats any row in the first returned table as an existing patient with
            // this ID number.
            GetHisDataObj(xmlForm);
            OutPatBL outPatBLLN = new OutPatBL(hisDataObj);
            DataSet ds = outPatBLLN.NewPatCheckIdNo(xmlForm.idCardNo);
            return ds;
        }

        /// <summary>
        /// 创建门诊患者，当卡号为空时 返回新建卡号并出错，当卡号出现重复时，返回重复卡号
        /// 返回创建成功值
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public bool AddOutPatient(WebServiceXmlFormEntity xmlForm)
        {
            // Creates an outpatient and card as one queued unit: it rejects an already used card
            // code, optionally rejects a duplicate ID number, gathers the automatic card-creation
            // charges, then calls FaceCash.AddOutPatient and commits only when a non-zero id comes
            // back.
            GetHisDataObj(xmlForm);
            // FaceCash receives this Transfer, so everything AddOutPatient writes is queued on it
            // and kept only if ExecuteAll runs below.
            ZYUtilTools.Transfer transferRoll = new ZYUtilTools.Transfer();
            ZYHISBLLMZSK.FaceCash faceCash = new ZYHISBLLMZSK.FaceCash(hisDataObj, transferRoll);
            OutPatBL outPatBLL = new OutPatBL(hisDataObj);
            //判断是否有就诊卡号重复（警告++++）
            decimal opId = outPatBLL.GetOPIDByCode(xmlForm.outPat.OutPatCode, xmlForm.CardType);
            // GetOPIDByCode returns -1 when the code and card type are unused; any other value
            // means the code is taken. This check throws instead of returning false, so callers
            // see an exception for this validation and false for a failed insert.
            if (opId != -1)
            {
                throw new Exception("就诊卡号已存在");
            }

            //输入证件号 验证是否有重复
            xmlForm.idCardNo = xmlForm.outPat.PatIdcard;
            DataSet ds = CheckIdCardNo(xmlForm);
            string IdCardCheckCanCreate = ConfigMZSK.GetConfigValueForValue("PatEditSet", "IdCardCheckCanCreate");
            // A duplicate ID number only blocks creation when PatEditSet/IdCardCheckCanCreate is
            // "1"; with any other setting the check result is ignored.
            if (IdCardCheckCanCreate == "1" && ds.Tables[0].Rows.Count > 0)
            {
                throw new Exception("该身份证号已存在就诊卡信息");
            }
            decimal purDocOutPatId = 0;

            List<OutCreateCardCharge> chargeList = new List<OutCreateCardCharge>();
            // With flageExe set to 1 the configured card-creation charges are fetched and reduced
            // to those whose AutoSelected is non-zero; with any other value no charges are
            // attached.
            if (xmlForm.flageExe == 1)
            {
                chargeList = outPatBLL.selectOutCreateCardChargeList();
                if (chargeList.Count > 0)
                {
                    // Walks backwards so removing an item never shifts an unchecked item into an
                    // index already passed; with AutoSelected values [1,0,0] a forward loop
                    // removing at index 1 would skip the item moving into that slot.
                    for (int i = chargeList.Count - 1; i >= 0; i--)
                    {
                        if (chargeList[i].AutoSelected == 0)
                        {
                            chargeList.Remove(chargeList[i]);
                        }
                    }
                }
            }
            try
            {
              
                // Only the first entry of payModelList is used as the payment, so an empty list
                // throws here and the catch below turns it into a rollback and false. The returned
                // id is stored on that payment model as OutPrepayId for the caller to read.
                purDocOutPatId = faceCash.AddOutPatient(xmlForm.outPat, "0", new DataTable(), xmlForm.payModelList[0], chargeList, xmlForm.passward, "0", 0, "", "0", 8);
                xmlForm.payModelList[0].OutPrepayId = purDocOutPatId;
            }
            catch (Exception)
            {
                // Any failure inside AddOutPatient discards the queued work and reports false; the
                // exception itself is not passed on.
                transferRoll.RollbackTran();
                return false;
            }
            // A zero id is treated as failure even without an exception.
            if (purDocOutPatId == 0)
            {
                transferRoll.RollbackTran();
                return false;
            }
            else
            {
                // Commits the queued patient, card and charge work; true is returned whenever the
                // id was non-zero.
                transferRoll.ExecuteAll();
                return true;

            }

        }

        /// <summary>
        /// 创建门诊患者，当卡号为空时 返回新建卡号并出错，当卡号出现重复时，返回重复卡号
        /// 返回创建成功值
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public bool AddOutPatientNotCheckIdCard(WebServiceXmlFormEntity xmlForm)
        {
            // Same flow as AddOutPatient without the ID-number duplicate check; it also builds the
            // charge list from a DataSet and does not write the returned id back to the payment
            // model.
            GetHisDataObj(xmlForm);
            ZYUtilTools.Transfer transferRoll = new ZYUtilTools.Transfer();
            ZYHISBLLMZSK.FaceCash faceCash = new ZYHISBLLMZSK.FaceCash(hisDataObj, transferRoll);
            OutPatBL outPatBLL = new OutPatBL(hisDataObj);
            //判断是否有就诊卡号重复（警告++++）
            decimal opId = outPatBLL.GetOPIDByCode(xmlForm.outPat.OutPatCode, xmlForm.CardType);
            if (opId != -1)
            {
                throw new Exception("就诊卡号已存在");
            }

            xmlForm.idCardNo = xmlForm.outPat.PatIdcard;

            decimal purDocOutPatId = 0;

            List<OutCreateCardCharge> chargeList = new List<OutCreateCardCharge>();
            // Only rows whose AUTO_SELECTED converts to exactly 1 are kept; a value of 2 passes
            // the non-zero filter in AddOutPatient but is dropped here.
            if (xmlForm.flageExe == 1)
            {
                DataSet ds = outPatBLL.GetCreateCardChargeList();
                if (ds.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        OutCreateCardCharge model = new OutCreateCardCharge();
                        if (Convert.ToDecimal(ds.Tables[0].Rows[i]["AUTO_SELECTED"]) == 1)
                        {
                            model.AutoId = Convert.ToDecimal(ds.Tables[0].Rows[i]["AUTO_ID"]);
                            model.ChargeId = Convert.ToDecimal(ds.Tables[0].Rows[i]["CHARGE_ID"]);
                            model.ChargeName = ds.Tables[0].Rows[i]["CHARGE_NAME"].ToString();
                            model.Quantity = Convert.ToDecimal(ds.Tables[0].Rows[i]["QUANTITY"]);
                            model.AutoSelected = Convert.ToDecimal(ds.Tables[0].Rows[i]["AUTO_SELECTED"]);
                            chargeList.Add(model);
                        }
                    }
                }
            }

            try
            {
               
                // The final argument is -1 here where AddOutPatient passes 8; the rollback and
                // commit handling below match AddOutPatient.
                purDocOutPatId = faceCash.AddOutPatient(xmlForm.outPat, "0", new DataTable(), xmlForm.payModelList[0], chargeList, xmlForm.passward, "0", 0, "", "0", -1);
            }
            catch (Exception)
            {
                transferRoll.RollbackTran();
                return false;
            }
            if (purDocOutPatId == 0)
            {
                transferRoll.RollbackTran();
                return false;
            }
            else
            {
                transferRoll.ExecuteAll();
                return true;

            }

        }

        /// <summary>
        /// 门诊病人补卡
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public string ReissuePatCard(WebServiceXmlFormEntity xmlForm, string outCardNoNew, string selCash, string blancePay, string changeCardFromWhere, int reason, ref string invoiceId, ref decimal newCardId)
        {
            // Reissues a card through FaceCash on a dedicated Transfer: an empty string from
            // ReissueCard means success and commits, any other string is an error message and
            // rolls back. Card type and old card id come from the form, and invoiceId and
            // newCardId pass through by reference so the caller receives what ReissueCard assigns.
            GetHisDataObj(xmlForm);
            ZYUtilTools.Transfer transferRoll = new ZYUtilTools.Transfer();
            ZYHISBLLMZSK.FaceCash faceCash = new ZYHISBLLMZSK.FaceCash(hisDataObj, transferRoll);
            int cardType = xmlForm.CardType;
            decimal outCardId = xmlForm.outPat.OutCardId;
            string patInHosId = Convert.ToString(xmlForm.patInHosId);
            string strReturn = faceCash.ReissueCard(ref invoiceId, outCardId, outCardNoNew, selCash, blancePay, cardType, ref newCardId, changeCardFromWhere, patInHosId, reason, "");
            if (strReturn == "")
            {
                transferRoll.ExecuteAll();
            }
            else
            {
                transferRoll.RollbackTran();
            }

            // The caller gets "ok" on success or ReissueCard's own message on failure, never an
            // empty string.
            string strResult = strReturn == "" ? "ok" : strReturn;
            return strResult;
        }

        /// <summary>
        /// Builds a throwaway form carrying only UserSysId so GetHisDataObj can load the operator;
        /// if this instance already holds a context, that one is reused and this UserSysId is
        /// ignored.
        /// </summary>
        public bool ChangeOutCardNo(string UserSysId, string NewOutCardNo, int NewCardType, decimal OldOutCardId, string SelCash, string BlancePay, string PaymentMethod, int Reason, ref string InvoiceId, ref decimal newCardId)
        {
            WebServiceXmlFormEntity xmlForm = new WebServiceXmlFormEntity();
            xmlForm.UserSysId = UserSysId;
            GetHisDataObj(xmlForm);

            ZYUtilTools.Transfer transferRoll = new ZYUtilTools.Transfer();
            ZYHISBLLMZSK.FaceCash faceCash = new ZYHISBLLMZSK.FaceCash(hisDataObj, transferRoll);
            FaceCash faceCashOut = new FaceCash(hisDataObj);
            // The output references are reset to an empty invoice id and 0 before HuanKa runs, so
            // the caller does not get back the values it passed in unless HuanKa assigns new ones.
            InvoiceId = "";
            newCardId = 0;
            // The exchange runs through the FaceCash built from hisDataObj alone; its boolean
            // result is returned as is.
            bool isSucess = faceCashOut.HuanKa(ref InvoiceId, NewOutCardNo, OldOutCardId, SelCash, BlancePay, NewCardType, ref newCardId, "0", "-1", Reason, PaymentMethod);
            return isSucess;
        }

        /// <summary>
        /// 查询挂号科室
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public DataRow[] GetRegiseterDept(WebServiceXmlFormEntity xmlForm)
        {
            GetHisDataObj(xmlForm);
            ZYHISDAL.COMM.IDepartmentDAL dalDept = ClassBuilder.GetInstance().GetClass<ZYHISDAL.COMM.IDepartmentDAL>();
            // Loads every department of the operator's hospital and filters in memory to rows with
            // FLAG_REGISTER=1 and DEPT_CLASS_ID=1; an empty array means no registrable department.
            return dalDept.SelectDepartmentByHospitalId(hisDataObj.HospitalId).Tables[0].Select(" FLAG_REGISTER=1 AND DEPT_CLASS_ID=1 ");
        }


        /// <summary>
        /// 返回挂号医生数据集
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public DataSet GetRegDoc(WebServiceXmlFormEntity xmlForm)
        {
            GetHisDataObj(xmlForm);
            ZYHISDAL.COMM.ISystemUserDAL dalSysUser = ClassBuilder.GetInstance().GetClass<ZYHISDAL.COMM.ISystemUserDAL>();
            // Needs xmlForm.Regmodel and its RegisterInfo to be present; only DeptId is read,
            // scoped to the operator's hospital.
            return dalSysUser.SelectRegisterDoctorByDept(xmlForm.Regmodel.RegisterInfo.DeptId, hisDataObj.HospitalId);

        }

        /// <summary>
        /// 返回坐诊医生数据集
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public DataSet GetOnWatchRegDoc(WebServiceXmlFormEntity xmlForm)
        {
            GetHisDataObj(xmlForm);
            ZYHISDAL.Out.IOutWatchScheduleDAL dalOutWatchSchedule = ClassBuilder.GetInstance().GetClass<ZYHISDAL.Out.IOutWatchScheduleDAL>();
            // Same inputs as GetRegDoc but reads the on-duty schedule, with the hospital id first
            // in the argument order.
            return dalOutWatchSchedule.SelectOnWatchRegDoc(hisDataObj.HospitalId, xmlForm.Regmodel.RegisterInfo.DeptId);
        }

        /// <summary>
        /// 获取挂号级别
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public DataSet GetRegisterClass(WebServiceXmlFormEntity xmlForm)
        {
            ZYHISDAL.DICT.IRegisterClassDAL dalRegisterClass = ClassBuilder.GetInstance().GetClass<ZYHISDAL.DICT.IRegisterClassDAL>();
            // Needs no operator context; the fixed "0" is passed straight to SelectRegisterClass.
            DataSet ds = dalRegisterClass.SelectRegisterClass("0");
            return ds;

        }

        /// <summary>
        ///    挂号金额
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public string QueryRegisterInfo(WebServiceXmlFormEntity xmlForm)
        {

            // Prices a registration: copies class, department and doctor from the form, looks up
            // the operator's workstation, asks RegisterChargeBL for the charge after preferential
            // rules and returns one field of its pipe-separated reply.
            GetHisDataObj(xmlForm);
            ParamGetRegisterCharge parGetRegisterCharge = new ParamGetRegisterCharge() { OutPatInfo = new OutPAT(), RegisterInfo = new RegisterInfo(), WorkStationInfo = new WorkStation() };
            IRegisterChargeBL registerChargeBLL = new RegisterChargeBL(hisDataObj);

            parGetRegisterCharge.RegisterInfo.RegisterClassId = xmlForm.Regmodel.RegisterInfo.RegisterClassId;
            // OutEmrClassId is fixed at -1 for every quote.
            parGetRegisterCharge.RegisterInfo.OutEmrClassId = -1;
            parGetRegisterCharge.RegisterInfo.DeptId = xmlForm.Regmodel.RegisterInfo.DeptId;
            parGetRegisterCharge.RegisterInfo.DocId = xmlForm.Regmodel.RegisterInfo.DocId;
            OutPAT outPat = GetOutPatInfo(xmlForm);
            // IsFirst is always false for these quotes, and the operator recorded is the form's
            // UserSysId.
            parGetRegisterCharge.RegisterInfo.IsFirst = false;
            parGetRegisterCharge.RegisterInfo.OperatorId = xmlForm.UserSysId;


            // The DAL needs HisDataObj assigned before SelectWorkStationById; GetHisDataObj sets
            // WorkStationId to -1 when the operator is found, so that is the id looked up.
            ZYHISDAL.COMM.IWorkStationDAL dalWorkStation = ZYHISDAL.ClassBuilder.GetInstance().GetClass<ZYHISDAL.COMM.IWorkStationDAL>();
            dalWorkStation.HisDataObj = hisDataObj;
            parGetRegisterCharge.WorkStationInfo = dalWorkStation.SelectWorkStationById(hisDataObj.WorkStationId);
            string msg = registerChargeBLL.GetRegisterChargeBaseAfterPreferential(parGetRegisterCharge);
            // The reply is split on '|' and only the second segment is returned: for "a|b|c" the
            // result is "b". A reply without any '|' throws IndexOutOfRangeException.
            string[] arrMsg = msg.Split('|');
            return arrMsg[1];
        }

        /// <summary>
        /// 挂号
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public string ExecRegister(WebServiceXmlFormEntity xmlForm)
        {
            // Creates a registration; the patient object comes from GetOutPatInfo, but the
            // OutPatId recorded is read from xmlForm.outPat, so the form's outPat must be
            // non-null.
            GetHisDataObj(xmlForm);
            ParamRegisterCreate parReisterCreate = new ParamRegisterCreate() { InvoiceXMLStr = null, OutPatInfo = new OutPAT(), PayList = new List<OutPayment>(), RegisterInfo = new RegisterInfo(), WorkStationInfo = new WorkStation() };
            parReisterCreate.OutPatInfo = GetOutPatInfo(xmlForm);
            // Assigning the form's RegisterInfo shares the object, so the OutPatId and
            // OperatorDeptId set next are also visible on xmlForm.Regmodel after the call.
            parReisterCreate.RegisterInfo = xmlForm.Regmodel.RegisterInfo;
            parReisterCreate.RegisterInfo.OutPatId = xmlForm.outPat.OutPatId;
            parReisterCreate.RegisterInfo.OperatorDeptId = hisDataObj.DeptId;
            parReisterCreate.PayList = xmlForm.Regmodel.PayList;
            ZYHISDAL.COMM.IWorkStationDAL dalWorkStation = ZYHISDAL.ClassBuilder.GetInstance().GetClass<ZYHISDAL.COMM.IWorkStationDAL>();
            dalWorkStation.HisDataObj = hisDataObj;
            parReisterCreate.WorkStationInfo = dalWorkStation.SelectWorkStationById(hisDataObj.WorkStationId);
            // RegisterBuilderBL receives a fresh Transfer; this method neither commits nor rolls
            // it back itself and returns CreateRegister's string as is.
            Transfer tr = new Transfer();
            IRegisterBuilderBL rb = new RegisterBuilderBL(tr, hisDataObj);
            string regStr = rb.CreateRegister(parReisterCreate, "", "", "", false, false, false);
            return regStr;
        }

        /// <summary>
        /// 门诊账户充值
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public string ExecCardRecharge(WebServiceXmlFormEntity xmlForm)
        {
            // Recharges the patient's card account: copies each requested payment, totals them,
            // builds a type-1 prepay record and an account-book entry for the same total, runs
            // FaceCash.ExCardRecharge, and reports the outcome as an underscore-separated string
            // instead of throwing.
            GetHisDataObj(xmlForm);
            // Patient resolution and the account lookup happen before the try block, so their
            // failures propagate as exceptions rather than becoming a "0_" reply.
            OutPAT outPat = GetOutPatInfo(xmlForm);
            string strReturn = "";
            decimal patId = outPat.OutPatId;
            decimal cardId = outPat.OutCardId;
            decimal totalAmount = 0;
            decimal prepayId = 0;
            List<OutPrepayPaymentRecord> paymentList = new List<OutPrepayPaymentRecord>();
            // Each payment is copied with the operator's clock time; totalAmount is the plain sum,
            // so payments of 50 and 30 give a recharge of 80.
            foreach (OutPrepayPaymentRecord payModel in xmlForm.payModelList)
            {
                OutPrepayPaymentRecord payment = new OutPrepayPaymentRecord();
                payment.PayTypeId = payModel.PayTypeId;
                payment.Amount = payModel.Amount;
                totalAmount += payModel.Amount;
                payment.CardCode = payModel.CardCode;
                payment.CreateTime = hisDataObj.DateTimeNow;
                payment.BusinessNo = payModel.BusinessNo;
                paymentList.Add(payment);
            }
            int prepayType = 1;
            ZYHISBLLComm.CardPayment.PatAccountBL patAccountBLL = new ZYHISBLLComm.CardPayment.PatAccountBL(hisDataObj);
            // The balance read here, before the recharge, is needed to work out consumeAmount
            // afterwards.
            ZYHISModel.COMM.PatAccount patAccount = patAccountBLL.GetPatAccount(patId);
            OutPrepayRecord prepayRecord = new OutPrepayRecord();
            prepayRecord.PatId = patId;
            prepayRecord.CardId = cardId;
            prepayRecord.HospitalId = hisDataObj.HospitalId;
            prepayRecord.PrepayType = prepayType;
            prepayRecord.PrepayProp = xmlForm.fundPropId;
            prepayRecord.CreateTime = hisDataObj.DateTimeNow;
            prepayRecord.Amount = totalAmount;
            prepayRecord.CasherId = hisDataObj.UserSysId;
            prepayRecord.CasherDeptId = hisDataObj.DeptId;
            prepayRecord.IsSettle = false;
            prepayRecord.PrepayIdBack = -1;
            // The tally dates get the same fixed date and the tally serials the same -1 that the
            // refund and cancellation records in this class use.
            prepayRecord.TallyTime = Convert.ToDateTime("2000-01-01");
            prepayRecord.TallySerial = -1;
            prepayRecord.TallySerialDept = -1;
            prepayRecord.TallyTimeDept = Convert.ToDateTime("2000-01-01");
            prepayRecord.TallyTimeFinance = Convert.ToDateTime("2000-01-01");
            prepayRecord.TallySerialFinance = -1;
            prepayRecord.WorkStationId = hisDataObj.WorkStationId;
            prepayRecord.PatAccountId = patAccount.PatAccountId;
            //增加账本
            ZYHISBLLComm.CardPayment.ParamAddPatAccountRecords parAddPatAccountRecords = new ZYHISBLLComm.CardPayment.ParamAddPatAccountRecords();
            parAddPatAccountRecords.PatId = patId;
            parAddPatAccountRecords.Amount = totalAmount;
            parAddPatAccountRecords.AmountProp = xmlForm.fundPropId;
            parAddPatAccountRecords.CardId = cardId;
            // AmountType 1 marks a recharge entry; the refund path uses 4 and the cancellation
            // path reuses the original record's prepay type.
            parAddPatAccountRecords.AmountType = 1;
            FaceCash faceCash = new FaceCash(hisDataObj);
            try
            {
                prepayId = faceCash.ExCardRecharge(paymentList, prepayRecord, parAddPatAccountRecords);
                // If the recharge filled in the record's PrepayCode, the code is handed back
                // through xmlForm.outPat.MedNo.
                if (prepayRecord.PrepayCode != null && prepayRecord.PrepayCode != "")
                {
                    xmlForm.outPat.MedNo = prepayRecord.PrepayCode;
                }
                ZYHISModel.COMM.PatAccount newPatAccount = patAccountBLL.GetPatAccount(patId);
                // consumeAmount is what the recharge did not leave on the account: with a balance
                // of 50, a recharge of 100 and a new balance of 120 it is 30, and the reply is
                // "1_30_120". When nothing else moved it is 0.
                decimal consumeAmount = patAccount.Balance + totalAmount - newPatAccount.Balance;
                strReturn = "1_" + consumeAmount.ToString() + "_" + newPatAccount.Balance.ToString();
                xmlForm.payModelList[0].OutPrepayId = prepayId;
            }
            catch (Exception ex)
            {
                // Any failure in the recharge or the balance re-read becomes "0_" plus the
                // exception message.
                strReturn = "0_" + ex.Message;
            }
            return strReturn;
        }

        /// <summary>
        /// 获取资金属性可退余额
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public DataSet GetFundPropBlance(WebServiceXmlFormEntity xmlForm)
        {
            // Returns, per fund property, the balance that can still be refunded after debts and
            // frozen money are taken off. As side effects it stores the resolved patient in
            // xmlForm.outPat and the account in xmlForm.patAccount, which ExecCardRefund relies on
            // after calling this.
            GetHisDataObj(xmlForm);
            ZYHISBLLComm.CardPayment.PatAccountBL patAccountBLL = new ZYHISBLLComm.CardPayment.PatAccountBL(hisDataObj);
            ZYHISBLLComm.CardPayment.PatAccountRecordsBL patAccountRecordsBLL = new ZYHISBLLComm.CardPayment.PatAccountRecordsBL(hisDataObj);
            OutPAT outPat = GetOutPatInfo(xmlForm);
            xmlForm.outPat = outPat;
            ZYHISModel.COMM.PatAccount patAccount = patAccountBLL.GetPatAccount(outPat.OutPatId);
            xmlForm.patAccount = patAccount;
            DataSet ds = patAccountRecordsBLL.GetFundPropBlance(patAccount.PatAccountId, false, false);
            if (ds == null)
            {
                throw new Exception("获取资金属性可退余额失败");
            }
            if (ds.Tables[0].Rows.Count > 0)
            {
                // Negative rows represent money owed; together with a positive FrozenAmount they
                // trigger the deduction below. With no negative rows and nothing frozen the rows
                // are returned untouched.
                DataRow[] negativeRows = ds.Tables[0].Select("BLANCE < 0");
                if (negativeRows.Length != 0 || patAccount.FrozenAmount > 0)
                {
                    //欠费及冻结金额从可退资金中扣除
                    decimal oweAmount = 0;
                    // Each negative balance is added into oweAmount and its row removed; Select
                    // returned an array, so removing rows from the table does not disturb this
                    // loop.
                    foreach (DataRow dr in negativeRows)
                    {
                        oweAmount += Convert.ToDecimal(dr["BLANCE"]);
                        ds.Tables[0].Rows.Remove(dr);
                    }
                    // oweAmount ends as a negative total: balances of -40 and a frozen amount of
                    // 20 give -60.
                    oweAmount += patAccount.FrozenAmount * -1;
                    // At least one refundable row must remain to absorb the debt, otherwise the
                    // whole query fails.
                    if (ds.Tables[0].Select("FLAG_BACK = 1").Length == 0)
                    {
                        throw new Exception("可退资金异常，剩余金额无法退费");
                    }
                    // Debt is taken from refundable rows in table order. With rows A (refundable,
                    // 100), B (not refundable, 50), C (refundable, 30) and oweAmount -60, A drops
                    // to 40 and the loop stops. With A at 50 instead, A is used up and removed
                    // (owe becomes -10), B is skipped and C drops to 20.
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        DataRow dr = ds.Tables[0].Rows[i];
                        if (!Convert.ToBoolean(dr["FLAG_BACK"]))
                        {
                            continue;
                        }
                        if (oweAmount >= 0)
                        {
                            break;
                        }
                        // A row larger than the remaining debt is reduced by it, which ends the
                        // deduction.
                        if (Convert.ToDecimal(dr["BLANCE"]) > oweAmount * -1)
                        {
                            dr["BLANCE"] = Convert.ToDecimal(dr["BLANCE"]) + oweAmount;
                            break;
                        }
                        // A row exactly equal to the debt is removed, which ends the deduction.
                        if (Convert.ToDecimal(dr["BLANCE"]) == oweAmount * -1)
                        {
                            ds.Tables[0].Rows.Remove(dr);
                            break;
                        }
                        // A smaller row is used up: its balance is added to the debt, the row is
                        // removed, and i steps back so the row that moved into this index is not
                        // skipped.
                        oweAmount += Convert.ToDecimal(dr["BLANCE"]);
                        ds.Tables[0].Rows.Remove(dr);
                        i--;
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// 门诊账户退费
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public decimal ExecCardRefund(WebServiceXmlFormEntity xmlForm)
        {
            // Refunds from the card account against one fund property: recomputes refundable
            // balances with GetFundPropBlance, turns the requested payments into negative payment
            // records, checks the total against that property's refundable balance, and hands a
            // type-3 prepay record and a type-4 account entry to FaceCash.ExCardRefund.
            GetHisDataObj(xmlForm);
            DataSet ds = null;
            try
            {
                ds = GetFundPropBlance(xmlForm);
            }
            catch (Exception ex)
            {
                // Re-thrown as a new exception carrying only the message, so the original
                // exception type and stack are not passed on.
                throw new Exception(ex.Message);
            }
            decimal totalAmount = 0;
            decimal refundId = 0;
            List<OutPrepayPaymentRecord> paymentList = new List<OutPrepayPaymentRecord>();
            foreach (OutPrepayPaymentRecord payModel in xmlForm.payModelList)
            {
                // Amounts are made positive on the caller's own models, so the form shows absolute
                // values afterwards: amounts of -30 and 20 become 30 and 20, the records get -30
                // and -20, and totalAmount is 50.
                payModel.Amount = Math.Abs(payModel.Amount);
                OutPrepayPaymentRecord payment = new OutPrepayPaymentRecord();
                payment.PayTypeId = payModel.PayTypeId;
                payment.Amount = -payModel.Amount;
                payment.CardCode = payModel.CardCode;
                payment.CreateTime = hisDataObj.DateTimeNow;
                payment.BusinessNo = payModel.BusinessNo;
                paymentList.Add(payment);
                totalAmount += payModel.Amount;
            }
            // Only the first refundable row for the requested fund property is checked: with 40
            // refundable and a total of 50, or with no matching row at all, the refund is refused.
            DataRow[] drsFundProp = ds.Tables[0].Select("FUND_PROP_ID=" + xmlForm.fundPropId.ToString() + " AND FLAG_BACK = 1");
            if (drsFundProp.Length == 0 || Convert.ToDecimal(drsFundProp[0]["BLANCE"]) < totalAmount)
            {
                throw new Exception("所退金额大于可退金额，退费失败！");
            }
            OutPrepayRecord prepayRecord = new OutPrepayRecord();
            // Patient, card and account ids come from the values GetFundPropBlance stored on the
            // form.
            prepayRecord.PatId = xmlForm.outPat.OutPatId;
            prepayRecord.CardId = xmlForm.outPat.OutCardId;
            prepayRecord.HospitalId = hisDataObj.HospitalId;
            prepayRecord.PrepayType = 3;
            prepayRecord.PrepayProp = xmlForm.fundPropId;
            prepayRecord.CreateTime = hisDataObj.DateTimeNow;
            prepayRecord.Amount = -totalAmount;
            prepayRecord.CasherId = hisDataObj.UserSysId;
            prepayRecord.CasherDeptId = hisDataObj.DeptId;
            prepayRecord.IsSettle = false;
            prepayRecord.PrepayIdBack = -1;
            prepayRecord.TallyTime = Convert.ToDateTime("2000-01-01");
            prepayRecord.TallySerial = -1;
            prepayRecord.TallySerialDept = -1;
            prepayRecord.TallyTimeDept = Convert.ToDateTime("2000-01-01");
            prepayRecord.TallyTimeFinance = Convert.ToDateTime("2000-01-01");
            prepayRecord.TallySerialFinance = -1;
            prepayRecord.PatAccountId = xmlForm.patAccount.PatAccountId;
            prepayRecord.WorkStationId = hisDataObj.WorkStationId;
            //增加账本
            ZYHISBLLComm.CardPayment.ParamAddPatAccountRecords parAddPatAccountRecords = new ZYHISBLLComm.CardPayment.ParamAddPatAccountRecords();
            parAddPatAccountRecords.PatId = xmlForm.outPat.OutPatId;
            parAddPatAccountRecords.Amount = -totalAmount;
            parAddPatAccountRecords.AmountProp = xmlForm.fundPropId;
            parAddPatAccountRecords.CardId = xmlForm.outPat.OutCardId;
            parAddPatAccountRecords.AmountType = 4;
            FaceCash faceCash = new FaceCash(hisDataObj);
            // The patient's card is loaded only to fill ParamCheckPatAccountBalance.outCardModel.
            AbstractOutPatBL outPatBLL = new OutPatBL(hisDataObj);
            OutCards outCard = outPatBLL.GetOutCards(xmlForm.outPat.OutCardId);
            ZYHISBLLComm.CardPayment.ParamCheckPatAccountBalance checkBalance = new ZYHISBLLComm.CardPayment.ParamCheckPatAccountBalance();
            checkBalance.outCardModel = outCard;
            try
            {
                // Only paymentList[0] is passed to ExCardRefund, and its returned id becomes the
                // method's result.
                refundId = faceCash.ExCardRefund(paymentList[0], prepayRecord, parAddPatAccountRecords, checkBalance, "0");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return refundId;
        }


        /// <summary>
        /// 保存现金诊间缴费信息及费用数据
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public bool DoCash(WebServiceXmlFormEntity xmlForm)
        {
            // Settles pending clinic charges for a patient: picks the temporary charge rows to
            // pay, verifies the offered payment types with ExecCashVerification, creates invoices
            // with the configured collect-fee builder, runs the post-payment stored procedure and,
            // when configured, updates physical-exam items; the created invoice ids are left in
            // xmlForm.invoiceMainIds.
            GetHisDataObj(xmlForm);
            decimal[] invoiceArry = new decimal[0];


            OutPAT outPat = GetOutPatInfo(xmlForm);
            //保存收费实体记录
            ZYHISBLLComm.FaceOutFee faceOutFee = new FaceOutFee(hisDataObj);
            ZYHISBLLComm.ChargeFee.IChargeBL chargeBll = new ZYHISBLLComm.ChargeFee.ChargeBL(hisDataObj);
            OutCollectFeeModelBL collectFeeModel = new OutCollectFeeModelBL();
            FaceCash faceCash = new FaceCash(hisDataObj);
            collectFeeModel.ChargeClassId = outPat.ChargeClassId;

            // An empty from_PrintOwnOrMzsk sends "0" to the builder and any non-empty value sends
            // "4".
            if (xmlForm.from_PrintOwnOrMzsk == "")   //45300 合并收费--》门诊取药--》收费
                collectFeeModel.from_PrintOwnOrMzsk = "0";
            else
                collectFeeModel.from_PrintOwnOrMzsk = "4";

            // "-1" means every pending charge row of the patient; otherwise the string is passed
            // to GetOutOrderChargeTmpListByAutoIdList as a list of charge row ids.
            if (xmlForm.OutOrderChargeTmpAutoIds == "-1")
            {
                collectFeeModel.OutOrderChargeTmps = faceCash.GetOutOrderChargeTmpByPatId(outPat.OutPatId);
            }
            else
            {
                collectFeeModel.OutOrderChargeTmps = chargeBll.GetOutOrderChargeTmpListByAutoIdList(xmlForm.OutOrderChargeTmpAutoIds);
            }

            // When DoCashByRegisterId is set, only rows belonging to the form's register id are
            // paid, so Regmodel.RegisterInfo must be filled in that case.
            if (xmlForm.DoCashByRegisterId)
            {
                collectFeeModel.OutOrderChargeTmps = collectFeeModel.OutOrderChargeTmps.Where(o => o.RegisterId == xmlForm.Regmodel.RegisterInfo.RegisterId).ToList();
            }
            collectFeeModel.OutPatId = outPat.OutPatId;
            collectFeeModel.NetBillNo = xmlForm.NetBillNo;
            WorkStation workStation = new WorkStation();
            // The builder receives a workstation whose id is -1 rather than the operator's
            // workstation row.
            workStation.WorkstationId = -1;
            OutPatBL outPatBll = new OutPatBL(hisDataObj);
            ZYHISModel.COMM.PatAccount patAccount = outPatBll.GetPatAccountInfo(outPat.OutPatId);
            //region 结算前处理

            IList<decimal> outOrderChargeIds = new List<decimal>();
            foreach (OutOrderChargeTmp chargeTmp in collectFeeModel.OutOrderChargeTmps)
            {
                outOrderChargeIds.Add(chargeTmp.AutoId);
            }

            // ExecCashVerification takes the payments as a table of strings: one row per payment
            // with type, amount in, an out amount of "0" and the usage type.
            DataTable dt = new DataTable();
            dt.Columns.Add("type", Type.GetType("System.String"));
            dt.Columns.Add("inamount", Type.GetType("System.String"));
            dt.Columns.Add("outamount", Type.GetType("System.String"));
            dt.Columns.Add("usageType", Type.GetType("System.String"));

            foreach (OutPayment payment in xmlForm.outPayMentModel)
            {
                dt.Rows.Add(new object[] { payment.PayType.ToString(), payment.InAmount.ToString(), "0", payment.UsageType });
            }
            //检测额外的支付类型是否有误
            string strReturn = faceCash.ExecCashVerification(outPat.OutPatId, patAccount.PatAccountId.ToString(), outOrderChargeIds, dt, xmlForm.UserSysId, false, -1, "0");
            if (strReturn != "1")
            {
                throw new Exception(strReturn);
            }

            ICollectFeeBuilderBL cashFeebuilder = MZSKChargeFactoryBL.GetICollectFeeBuilderBL(hisDataObj);
            cashFeebuilder.HisDataObj = hisDataObj;
            IList<IOutInvoiceBL> outInvoiceBLLS = null;
            string billNo = "";
            // invoiceArry, outInvoiceBLLS and billNo are filled by the builder; only invoiceArry
            // is used afterwards.
            bool isSucceed = cashFeebuilder.CreateCollectFee(out invoiceArry, collectFeeModel, (IList<OutPayment>)xmlForm.outPayMentModel, workStation, xmlForm.UserSysId, "", out outInvoiceBLLS, out billNo);
            if (isSucceed)
            {
                // The stored procedure runs only after a successful collection, with the invoice
                // ids joined into one string and the operator taken from base.HisDataObj.
                OutStoredExecBL stroed = new OutStoredExecBL(hisDataObj);
                stroed.RunSPAfterCashSuccessWithoutTran(invoiceArry.GetStrJoinFromList(), collectFeeModel.OutPatId, base.HisDataObj.UserSysId);
            }

            // Physical-exam follow-up needs both a successful collection and
            // CashItemSel/PhyscialCash set to "1"; its failures are logged inside and do not
            // change the returned result.
            if (isSucceed && ConfigMZSK.GetConfigValueForValue("CashItemSel", "PhyscialCash") == "1")
            {
                //如果有体检项目
                OperateForPhyicalAfterCash(invoiceArry, outPat.OutPatId.ToString());
            }
            // Stored even when collection failed, so the form then holds whatever the builder left
            // in the out parameter.
            xmlForm.invoiceMainIds = invoiceArry;

            return isSucceed;
        }

        /// <summary>
        /// 收款后回更体检项目状态
        /// </summary>
        /// <param name="invoiceIds"></param>
        /// <param name="patId"></param>
        private void OperateForPhyicalAfterCash(decimal[] invoiceIds, string patId)
        {
            // For every invoice it collects the treatment rows whose Id1 is 11, which the inline
            // comment marks as physical-exam items, maps each row's Col1 to its invoice detail id,
            // flags those invoices as executed, and finally sends all collected pairs to the
            // physical-exam service in one call.
            IDictionary<string, string> combs = new Dictionary<string, string>();
            try
            {
                ZYHISDAL.Out.IOutChargeCureDAL outChargeCureDAL = ClassBuilder.GetInstance().GetClass<ZYHISDAL.Out.IOutChargeCureDAL>();

                ZYHISBLLComm.WebServiceForPhysical webServiceForPhysicalBLL = new WebServiceForPhysical(hisDataObj);

                foreach (decimal invoiceId in invoiceIds)
                {
                    IList<ZYHISModel.OutChargeCure> outChargeCureList = new List<ZYHISModel.OutChargeCure>();
                    outChargeCureList = outChargeCureDAL.SelectOutChargeCuresByInvoiceId(invoiceId);
                    int flagExec = 0;
                    foreach (ZYHISModel.OutChargeCure cure in outChargeCureList)
                    {
                        if (cure.Id1 == 11)//如果是体检项目         
                        {
                            // Dictionary.Add throws on a repeated Col1, even across invoices; that
                            // lands in the catch below, which logs and stops further processing.
                            combs.Add(cure.Col1, cure.InvoiceDetailId.ToString());
                            flagExec = 1;
                        }
                    }
                    // The executed flag is updated per invoice as soon as its items are found,
                    // before the service call; a later failure is not followed by any undo in this
                    // method.
                    if (flagExec == 1)//如果是体检项目
                    {
                        outChargeCureDAL.UpdateFlagExecByInvoiceId(invoiceId);
                    }
                }

                // No service call is made when no physical-exam item was found.
                if (combs.Count > 0)
                {
                    webServiceForPhysicalBLL.ModiChargeStatusToPhysical(decimal.Parse(patId), hisDataObj.HospitalId, hisDataObj.UserSysId, combs);
                }
            }
            catch (Exception)
            {
                // Every failure is swallowed here: the patient, hospital, operator and each pair
                // collected so far are written as an XML document to the error log under
                // "PhyscialCharge".
                StringBuilder paramData = new StringBuilder();
                paramData.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
                paramData.Append("<outPatId>" + patId);
                paramData.Append("</outPatId><hosCode>" + hisDataObj.HospitalId);
                paramData.Append("</hosCode><operatorId>" + hisDataObj.UserSysId);
                paramData.Append("</operatorId><combs>");
                foreach (KeyValuePair<string, string> kvItem in combs)
                {
                    paramData.Append("<comb><personCombId>" + kvItem.Key);
                    paramData.Append("</personCombId><payPrimary>" + kvItem.Value);

                    paramData.Append("</payPrimary></comb>");
                }
                paramData.Append("</combs></root>");
                ErrorLog.AddErrorLog("PhyscialCharge", "收款后回更体检收费标识失败，参数：" + paramData.ToString(),"");
            }
        }

        /// <summary>
        /// 获取病历信息
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public DataSet GetClinicRecord(WebServiceXmlFormEntity xmlForm)
        {
            GetHisDataObj(xmlForm);
            OutPAT outPat = GetOutPatInfo(xmlForm);
            ZYHISDAL.Out.IOutChargeMainDAL dalOutChargeMain = ClassBuilder.GetInstance().GetClass<ZYHISDAL.Out.IOutChargeMainDAL>();
            // Returns the patient's clinic records between beginDate and endDate, which are passed
            // to the DAL as the form's strings.
            DataSet ds = dalOutChargeMain.SelectClinicRecord(outPat.OutPatId, xmlForm.beginDate, xmlForm.endDate);
            return ds;


        }

        /// <summary>
        /// 查询的结束时间：只给日期时取到当天最后一秒
        /// </summary>
        public static DateTime EndOfEndDate(string endDate)
        {
            // A value whose time of day is exactly midnight, including a date-only string, is
            // pushed to 23:59:59 of the same day; any other time, such as 14:30, is returned
            // unchanged. DateTime.Parse throws FormatException on an unparseable string.
            DateTime end = DateTime.Parse(endDate);
            return end.TimeOfDay == TimeSpan.Zero ? end.AddDays(1).AddSeconds(-1) : end;
        }

        /// <summary>
        /// 获取发票主表信息
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public DataSet GetInvoiceMainByWhere(WebServiceXmlFormEntity xmlForm)
        {
            GetHisDataObj(xmlForm);
           
            InvoiceCodeSetOperatorBL invoiceMainOperatorBl = new InvoiceCodeSetOperatorBL(hisDataObj);
            // Fetches invoice headers for the patient by outpatient id and card code; the range
            // starts at beginDate and ends at EndOfEndDate(endDate), so a date-only end covers
            // that whole day. The other positional arguments are fixed for this query.
            return invoiceMainOperatorBl.GetInvoiceMainByConditions(xmlForm.outPatId, "", xmlForm.OutPatCode, 0, "", DateTime.Parse(xmlForm.beginDate), EndOfEndDate(xmlForm.endDate), 1, "0", "", false, -1, 8, "", "", "", 0, -1, -1, "", 0, 0, 0, 0, 1, false, "-1", "", "0", "-1", -1, "");

        }

                /// <summary>
        /// 根据发票明细表 明细表领域
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public DataSet GetInvocieDeaByInvoiceIdList(WebServiceXmlFormEntity xmlForm)
        {

            // Only the first id in invoiceMainIds is used, so the array must hold at least one
            // element; the call uses the hisDataObj this instance already holds and does not call
            // GetHisDataObj.
            IInvoiceForCardPaymentBL invoicecardpaymentBL = new InvoiceForCardPaymentBL(hisDataObj);
            return invoicecardpaymentBL.GetInvoiceDetailsForCardPayment(xmlForm.invoiceMainIds[0], "1");
        }

        /// <summary>
        /// 获取处方信息
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public DataSet GetOutOrderChargeTemp(WebServiceXmlFormEntity xmlForm)
        {
            // Before returning the pending prescription charges it regenerates prescription codes
            // for this one patient; a missing patient or a CreatePresCode failure throws.
            GetHisDataObj(xmlForm);
            ZYHISDAL.Out.IOutOrderChargeTmpDAL dalOutOrderChargeTemp = ClassBuilder.GetInstance().GetClass<ZYHISDAL.Out.IOutOrderChargeTmpDAL>();
            OutPAT outPat = GetOutPatInfo(xmlForm);
            if (outPat != null)
            {
                FaceMainOrder fmo = new FaceMainOrder(hisDataObj);
                IList<decimal> outPatIdList = new List<decimal>();
                outPatIdList.Add(outPat.OutPatId);
                // CreatePresCode signals failure by returning this exact message; any other reply
                // is treated as success.
                if (fmo.CreatePresCode(outPatIdList) == "程序错误！")
                {
                    throw new Exception("更新处方时出错！");
                }

                return dalOutOrderChargeTemp.SelectOutOrderChargeTempForGarneVel(outPat.OutPatId);
            }
            else
            {
                throw new Exception("患者信息错误！");
            }
        }

        public DataSet GetOutOrderChargeTempByDoc(WebServiceXmlFormEntity xmlForm)
        {
            GetHisDataObj(xmlForm);
            ZYHISDAL.Out.IOutOrderChargeTmpDAL dalOutOrderChargeTemp = ClassBuilder.GetInstance().GetClass<ZYHISDAL.Out.IOutOrderChargeTmpDAL>();
            OutPAT outPat = GetOutPatInfo(xmlForm);
            if (outPat != null)
            {
                // Same patient check as GetOutOrderChargeTemp, but without regenerating
                // prescription codes, and it reads the by-doctor query.
                return dalOutOrderChargeTemp.SelectOutOrderChargeTempForGarneVelByDoc(outPat.OutPatId);
            }
            else
            {
                throw new Exception("患者信息错误！");
            }
        }

        /// <summary>
        /// 获取门诊处方票据
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public DataSet GetOutOrderChargeTmpCollent(WebServiceXmlFormEntity xmlForm)
        {
            GetHisDataObj(xmlForm);
            ZYHISDAL.Out.IOutOrderChargeTmpDAL dalOutOrderChargeTemp = ClassBuilder.GetInstance().GetClass<ZYHISDAL.Out.IOutOrderChargeTmpDAL>();
            OutPAT outPat = GetOutPatInfo(xmlForm);
            if (outPat != null)
            {
                // Same patient check again, returning the pending charges grouped for invoice
                // collection.
                return dalOutOrderChargeTemp.SelectOutOrderChargeTempCollectChargeInvoice(outPat.OutPatId);
            }
            else
            {
                throw new Exception("患者信息不存在！");
            }
        }

        /// <summary>
        /// 获取住院费用记录
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public DataSet GetPatInBillRecords(WebServiceXmlFormEntity xmlForm)
        {

            GetHisDataObj(xmlForm);
            FaceChargeComm faceChargeComme = new FaceChargeComm(hisDataObj);
            // With PublicParaIsTrue the stay is resolved through GetPatInHosInfo, from
            // PatInHosCode or the outpatient, and the found PAT_IN_HOS_ID is written to
            // xmlForm.patInHosId; otherwise patInHosId from the form is used as given.
            if (xmlForm.PublicParaIsTrue) //使用病案号时 PublicParaIsTrue 为true,使用patInHosId时，PublicParaIsTrue为false
            {
                DataSet patHospitalInfo = GetPatInHosInfo(xmlForm);
                if (patHospitalInfo == null || patHospitalInfo.Tables[0].Rows.Count < 1)
                {
                    // No matching stay returns null rather than an empty set.
                    return null;
                }
                xmlForm.patInHosId = Convert.ToDecimal(patHospitalInfo.Tables[0].Rows[0]["PAT_IN_HOS_ID"]);
            }
            DataSet ds = faceChargeComme.GetInBillRecordInfo(xmlForm.patInHosId, xmlForm.beginDate, xmlForm.endDate);
            return ds;
        }

        /// <summary>
        /// 获取hisObjdata
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public HISDataObj GetHisDataObj(WebServiceXmlFormEntity xmlForm)
        {
            // Builds the operator context once per instance: after the first call the cached
            // object is returned and a later form's UserSysId is ignored.
            if (hisDataObj != null)
            {
                return hisDataObj;
            }
            else
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                hisDataObj.UserSysId = xmlForm.UserSysId;
                ZYHISBLLComm.ISystemUserBL systemUserBLL = new ZYHISBLLComm.SystemUserBL(hisDataObj);
                SystemUser sysUser = systemUserBLL.GetSystemUserById(xmlForm.UserSysId);
                // An unknown user is not an error: the context keeps UserSysId, but DeptId,
                // HospitalId and WorkStationId are left unset and later hospital-scoped queries
                // run with them that way.
                if (sysUser != null)
                {
                    hisDataObj.DeptId = sysUser.DeptId;
                    hisDataObj.HospitalId = sysUser.HospitalId;
                    // WorkStationId is always -1 for web-service callers; QueryRegisterInfo and
                    // ExecRegister look up that id.
                    hisDataObj.WorkStationId = -1;
                    hisDataObj.SystemUser = sysUser;
                }
                return hisDataObj;
            }
        }

        /// <summary>
        /// 保存门诊医保结算主表及发票对应关系
        /// </summary>
        /// <param name="xmlForm"></param>
        public void SaveReimSettle(WebServiceXmlFormEntity xmlForm)
        {
            // Writes the outpatient insurance settlement header and one link row per invoice on a
            // single Transfer; failures in the insert phase are logged and rolled back instead of
            // thrown, and the method returns normally either way.
            ZYUtilTools.Transfer tran = new ZYUtilTools.Transfer();
            GetHisDataObj(xmlForm);
            ZYHISDAL.Out.IOutChargeMainDAL dalOutChargeMain = ClassBuilder.GetInstance().GetClass<ZYHISDAL.Out.IOutChargeMainDAL>(tran);
            // The patient and charge-class lookups sit outside the try block, so their failures
            // propagate to the caller instead of being logged.
            OutPatBL outPatBLL = new OutPatBL((HISDataObj)null);
            OutPAT outPat = outPatBLL.GetOutPat(xmlForm.outPatId, 0);
            int chargeClassId = outPat.ChargeClassId;
            ZYHISDAL.DICT.IChargeClassDAL dalChargeClass = GetDALInstance<ZYHISDAL.DICT.IChargeClassDAL>(tran);
            ChargeClassFull chargeClass = dalChargeClass.SelectChargeClassFull(chargeClassId);
            // The networking patient class comes from the patient's charge class and the name from
            // the patient record, overwriting whatever the caller put in OutNetworkSettleMain.
            xmlForm.OutNetworkSettleMain.NetworkingPatClassId = chargeClass.NetworkingPatClassId;
            xmlForm.OutNetworkSettleMain.NetworkPatName = outPat.PatName;
            IOutNetworkSettleMainDAL dalSettleMain = GetDALInstance<IOutNetworkSettleMainDAL>(tran);
            IOutNetworkVsInvoiceDAL dalVsInvoice = GetDALInstance<IOutNetworkVsInvoiceDAL>(tran);
            // The serial DAL is not bound to tran, so fetching serials is not part of the queued
            // work.
            ZYHISDAL.ICreateSerial dalCreateSerial = ClassBuilder.GetInstance().GetClass<ZYHISDAL.ICreateSerial>();
            bool isSuccess = false;
            decimal invoiceGroupId = -1;
            try
            {
                // Two separate serials: one for the settlement id, which the link rows also carry,
                // and one for the header row id.
                decimal settleId = dalCreateSerial.GetNewSerial("OUT_NETWORK_SETTLE_ID");
                decimal settleMainId = dalCreateSerial.GetNewSerial("OUT_NETWORK_SETTLE_MAIN_ID");
                xmlForm.OutNetworkSettleMain.OutNetworkSettleId = settleId;
                xmlForm.OutNetworkSettleMain.OutNetworkSettleMainId = settleMainId;
                isSuccess = dalSettleMain.InsertModel(xmlForm.OutNetworkSettleMain);
                if (!isSuccess)
                {
                    // A false insert is turned into an exception so it takes the same
                    // log-and-rollback path as a thrown error.
                    throw new Exception();
                }
                if (xmlForm.invoiceMainIds != null)
                {
                    // Each invoice is read to capture its InvoiceGroupId for the error log, so the
                    // log shows the group of the last invoice processed.
                    foreach (decimal invoiceId in xmlForm.invoiceMainIds)
                    {
                        OutChargeMain chargeMain = dalOutChargeMain.SelectChargeMainById(invoiceId);
                        invoiceGroupId = chargeMain.InvoiceGroupId;
                        ZYHISModel.ReimInterface.OutNetworkVsInvoice vsInvoice = new ZYHISModel.ReimInterface.OutNetworkVsInvoice();
                        vsInvoice.InvoiceId = invoiceId;
                        vsInvoice.OutNetworkSettleId = settleId;
                        isSuccess = dalVsInvoice.InsertModel(vsInvoice);
                        if (!isSuccess)
                        {
                            throw new Exception();
                        }
                    }
                }
            }
            catch (Exception)
            {
                ErrorLog.AddErrorLog("自助pos", "自助机银联缴费向医保结算主表及发票对应表写入数据失败发票组ID：" + invoiceGroupId.ToString() + "参数：" + xmlForm.OutNetworkSettleMain.ToXML().InnerXml, "StandardInterfaceEntity");
                tran.RollbackTran();
                return;
            }
            // A failed commit is only logged; nothing is retried.
            if (!tran.ExecuteAll())
            {
                ErrorLog.AddErrorLog("自助pos", "自助机银联缴费向医保结算主表及发票对应表写入数据失败发票组ID：" + invoiceGroupId.ToString() + "参数：" + xmlForm.OutNetworkSettleMain.ToXML().InnerXml, "StandardInterfaceEntity");
            }
        }

        /// <summary>
        /// 保存住院医保结算主表
        /// </summary>
        /// <param name="xmlForm"></param>
        public void SaveReimInSettle(WebServiceXmlFormEntity xmlForm)
        {
            // Same pattern as SaveReimSettle for inpatients: the networking class comes from
            // xmlForm.chargeClassId, one serial becomes the settlement id, and every step,
            // including the context and charge-class lookups, is inside the try, so all failures
            // are logged and rolled back.
            ZYUtilTools.Transfer tran = new ZYUtilTools.Transfer();
            try
            {
                bool isSuccess = false;
                GetHisDataObj(xmlForm);
                ZYHISDAL.DICT.IChargeClassDAL dalChargeClass = GetDALInstance<ZYHISDAL.DICT.IChargeClassDAL>(tran);
                ChargeClassFull chargeClass = dalChargeClass.SelectChargeClassFull(xmlForm.chargeClassId);
                xmlForm.InNetworkSettleMain.NetworkingPatClassId = chargeClass.NetworkingPatClassId;
                IInNetworkSettleMainDAL dalSettleMain = GetDALInstance<IInNetworkSettleMainDAL>(tran);
                ZYHISDAL.ICreateSerial dalCreateSerial = ClassBuilder.GetInstance().GetClass<ZYHISDAL.ICreateSerial>();
                decimal settleId = dalCreateSerial.GetNewSerial("IN_NETWORK_SETTLE_ID");
                xmlForm.InNetworkSettleMain.InNetworkSettleId = settleId;
                isSuccess = dalSettleMain.InsertModel(xmlForm.InNetworkSettleMain);
                if (!isSuccess)
                {
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                ErrorLog.AddErrorLog("住院自助pos", "自助机银联缴费向医保结算主表写入信息失败 参数：" + xmlForm.InNetworkSettleMain.ToXML().InnerXml, "StandardInterfaceEntity");
                tran.RollbackTran();
                return;
            }
            if (!tran.ExecuteAll())
            {
                ErrorLog.AddErrorLog("住院自助pos", "自助机银联缴费向医保结算主表写入信息失败 参数：" + xmlForm.InNetworkSettleMain.ToXML().InnerXml, "StandardInterfaceEntity");
            }
        }

        /// <summary>
        /// 查询患者挂号记录
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public DataSet QueryPatRegisterRecordByWhere(WebServiceXmlFormEntity xmlForm)
        {
            // Runs without an operator context; the InvalidRegister/InvalidPatInfoFirst setting is
            // handed to the DAL as read, and Convert.ToDateTime leaves a date-only endDate at
            // midnight at the start of that day.
            ZYHISDAL.Out.IRegisterDAL dalRegister = GetDALInstance<ZYHISDAL.Out.IRegisterDAL>();
            string invalidPatInfoFirst = ConfigMZSK.GetConfigValueForValue("InvalidRegister", "InvalidPatInfoFirst");
            DataSet ds = dalRegister.SelectRegistRecordByOutPatId(xmlForm.outPatId, "", Convert.ToDateTime(xmlForm.beginDate), Convert.ToDateTime(xmlForm.endDate), invalidPatInfoFirst);
            return ds;
        }

        /// <summary>
        /// 住院预交金缴费
        /// </summary>
        /// <param name="xmlForm"></param>
        public string DoInPrepay(WebServiceXmlFormEntity xmlForm)
        {
            // Stamps the prepay record with the operator, department and current time before
            // FaceIn saves it; AddNewPrepayRecord returns an empty string on success.
            GetHisDataObj(xmlForm);
            ZYHISBLLZYGL.FaceIn faceIn = new FaceIn(hisDataObj);
            xmlForm.PrepayPara.PrepayRecordModel.CasherId = hisDataObj.UserSysId;
            xmlForm.PrepayPara.PrepayRecordModel.CasherDeptId = hisDataObj.DeptId;
            xmlForm.PrepayPara.PrepayRecordModel.CreateTime = hisDataObj.DateTimeNow;
            string useXml = faceIn.AddNewPrepayRecord(xmlForm.PrepayPara);

            if (useXml == "")
            {
                // Success reply is "1|", then the PrepayCode read from the model after the save,
                // then the creation time.
                useXml += "1|" + xmlForm.PrepayPara.PrepayRecordModel.PrepayCode + "|" + xmlForm.PrepayPara.PrepayRecordModel.CreateTime.ToString();

            }
            else
            {
                // A non-empty reply from the save is treated as failure, and the result carries
                // "0|" with that message and the current time.
                useXml = useXml + "0|保存押金失败：" + useXml + "|" + hisDataObj.DateTimeNow.ToString();
            }
            return useXml;

        }

        /// <summary>
        /// 作废交款
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public string DoCancelInPrepay(WebServiceXmlFormEntity xmlForm)
        {
            // Cancels an inpatient prepayment by loading the original, turning it into a reversing
            // record and letting FaceIn.InvalidPrepayRecoed store it; the numeric reply is mapped
            // to a "1|" or "0|message" string.
            GetHisDataObj(xmlForm);
            ZYHISBLLZYGL.FaceIn faceIn = new FaceIn(hisDataObj);
            ParamPrepay paraPrepay = null;
            paraPrepay = faceIn.GetPrepayRecordByPrepayId(xmlForm.prePayId);
            if (paraPrepay == null || paraPrepay.PrepayRecordModel == null)
            {
                return "0|未能根据预交金单据ID获取要进行作废的预交金!";
            }
            // The reversal is the original with the amount negated (100 becomes -100), PrepayType
            // 4, OrderNo 0, the current operator and time, and PrepayIdBack pointing at the record
            // being cancelled.
            paraPrepay.PrepayRecordModel.Amount = -paraPrepay.PrepayRecordModel.Amount;
            paraPrepay.PrepayRecordModel.CreateTime = hisDataObj.DateTimeNow;
            paraPrepay.PrepayRecordModel.OrderNo = 0;
            paraPrepay.PrepayRecordModel.PrepayType = 4;
            paraPrepay.PrepayRecordModel.CasherDeptId = hisDataObj.DeptId;
            paraPrepay.PrepayRecordModel.CasherId = hisDataObj.UserSysId;
            paraPrepay.PrepayRecordModel.PrepayIdBack = xmlForm.prePayId;
            string strReturn = "";
            string invalidReturn = faceIn.InvalidPrepayRecoed(xmlForm.prePayId, paraPrepay);
            switch (invalidReturn)
            {
                // "0" is success, and the reversing record is then left in xmlForm.PrepayPara for
                // the caller; codes "1" to "3" have their own messages and anything else gives a
                // generic failure.
                case "0":
                    strReturn = "1|";
                    xmlForm.PrepayPara = paraPrepay;
                    break;
                case "1":
                    strReturn = "0|押金单据号未维护，请维护后再进行此操作！";
                    break;
                case "2":
                    strReturn = "0|更新预交押金失败！";
                    break;
                case "3":
                    strReturn = "0|添加住院患者作废押金信息失败！";
                    break;
                default:
                    strReturn = "0|作废失败！";
                    break;

            }
            return strReturn;
        }

        /// <summary>
        ///  获取住院病人实体（DataSet）
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public PatInHospital GetPatInHospitalMode(WebServiceXmlFormEntity xmlForm)
        {
            // Prefers PatInHosCode; only when it is empty does a positive patInHosId select the
            // stay, and with neither the result is null. The DAL gets a fresh Transfer and the
            // operator context.
            ZYHISDAL.In.IInPatsDAL dalInPats = GetDALInstance<ZYHISDAL.In.IInPatsDAL>(new Transfer());
            dalInPats.HisDataObj = GetHisDataObj(xmlForm);
            PatInHospital patInHospital = null;
            if (xmlForm.PatInHosCode != "")
            {
                patInHospital = dalInPats.SelectPatInHospital(xmlForm.PatInHosCode);
            }
            else 
            {
                if (xmlForm.patInHosId > 0)
                {
                    patInHospital = dalInPats.SelectPatInHospital(xmlForm.patInHosId);
                }
            }
            return patInHospital;
        }

        /// <summary>
        /// 获取住院病人实体扩展表）
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public PatInHosExtended GetPatInHospitalExtendMode(WebServiceXmlFormEntity xmlForm)
        {
            // Needs no operator context; the extended record is looked up by patInHosId alone.
            ZYHISDAL.In.IInPatsDAL dalInPats = GetDALInstance<ZYHISDAL.In.IInPatsDAL>(new Transfer());
            return dalInPats.SelectPatInHosExtended(xmlForm.patInHosId);
        }

        /// <summary>
        /// 获取住院预交金记录
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public DataSet QueryPatPrepayRecords(WebServiceXmlFormEntity xmlForm)
        {
            GetHisDataObj(xmlForm);
            ZYHISBLLZYGL.FaceIn faceIn = new FaceIn(hisDataObj);
            return faceIn.GetPrepayRecordDsByHosId(xmlForm.patInHosId);
        }

        /// <summary>
        /// 根据预交金Id 获取返回回来的记录
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public DataSet QueryPatPrepayRecordsDea(WebServiceXmlFormEntity xmlForm)
        {
            // Uses the existing hisDataObj without calling GetHisDataObj; records are looked up by
            // prePayId.
            ZYHISBLLZYGL.FaceIn faceIn = new FaceIn(hisDataObj);
            return faceIn.GetPrepayRecoedByPrepayId(xmlForm.prePayId);
        }

        /// <summary>
        /// 根据身份证 获得患者
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public DataSet QueryPatineInfoByIdNo(WebServiceXmlFormEntity xmlForm)
        {
            GetHisDataObj(xmlForm);
            DataSet ds = new DataSet();
            ZYHISDAL.Out.IOutPatDAL dalOutpat = ClassBuilder.GetInstance().GetClass<ZYHISDAL.Out.IOutPatDAL>();
            // With an empty ID number an empty DataSet is returned rather than null.
            if (xmlForm.idCardNo != "" && xmlForm != null)
            {
                ds = dalOutpat.SelectOutPatInfoByCardId(xmlForm.idCardNo);
            }
            return ds;
        }

        /// <summary>
        /// 查询出住院发票主表
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public DataSet QueryInPatSettleMainByWhere(WebServiceXmlFormEntity xmlForm)
        {
            GetHisDataObj(xmlForm);
            DataSet ds  = new DataSet();
            ZYHISDAL.In.IInvoiceCodeDAL dalInvoiceCode = ClassBuilder.GetInstance().GetClass<ZYHISDAL.In.IInvoiceCodeDAL>(new Transfer(), hisDataObj);
            // patInHosId is the only key; the dates go through Convert.ToDateTime, so a date-only
            // endDate means midnight at the start of that day. The other positional arguments are
            // fixed.
            ds = dalInvoiceCode.SelectSettleMainByConditions(xmlForm.patInHosId, "", 0, "", Convert.ToDateTime(xmlForm.beginDate), Convert.ToDateTime(xmlForm.endDate), 2, "0", "", "0", "0", -1,"","","");
            return ds;
      
        }

        /// <summary>
        /// 获取发票与医保等信息
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public DataSet GetInvoceAllInfoByInvoiceId(WebServiceXmlFormEntity xmlForm)
        {
            GetHisDataObj(xmlForm);
            ZYHISDAL.Out.IOutChargeMainDAL dalOutChargeMain = ClassBuilder.GetInstance().GetClass<ZYHISDAL.Out.IOutChargeMainDAL>(new Transfer());
            DataSet ds = null;
            // Results for each invoice are merged into one DataSet whose schema is cloned from the
            // first result; tables 0 and 1 are merged, so every result must carry both. For three
            // ids the returned tables hold the rows of all three, and an empty array returns null.
            for (int i = 0; i < xmlForm.invoiceMainIds.Length; i++)
            {
                DataSet newDs = dalOutChargeMain.SelectInvoiceALLMessage(xmlForm.invoiceMainIds[i].ToString());
                if (i == 0)
                { ds = newDs.Clone(); }
                ds.Tables[0].Merge(newDs.Tables[0]);
                ds.Tables[1].Merge(newDs.Tables[1]);
            }

            return ds;
        }

        /// <summary>
        /// 解析卡号
        /// 添加银行卡判断
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public string GetCardInfoByFullNo(WebServiceXmlFormEntity xmlForm)
        {
            GetHisDataObj(xmlForm);
            string cardFullNo = xmlForm.OutPatCode;
            string outCardNo = "";
            // The decryptor is chosen from the full input length before any bank-card trimming, so
            // a trimmed bank number with no linked card is decrypted by the decryptor for the
            // original length.
            ICardNoEncrypt cardNoCL = CardNoEncryptFactoryBL.CreateCardNoEncrypt(cardFullNo.Length);//创建卡解密实体
            //判断是否为银行卡
            if (ConfigContent.GetConfigValue("BankCardPayment") == "1" && cardFullNo.Length >= 19)
            {
                // Bank cards are recognised only when BankCardPayment is "1" and the input has at
                // least 19 characters: the number is cut at the first '=' or, without one, after
                // 19 characters. A 37-character swipe with '=' at index 19 keeps its first 19
                // characters.
                cardFullNo = cardFullNo.Substring(0, cardFullNo.IndexOf('=') != -1 ? cardFullNo.IndexOf('=') : 19);
                OutPatBL outPatBLLN = new OutPatBL(hisDataObj);
                OutCards out_cards = outPatBLLN.SelectPatCodeByBankCard(cardFullNo);
                if (null != out_cards)
                {
                    outCardNo = out_cards.OutCardNo.ToString();
                }

            }
            // Decryption runs when bank payment is off, the input is shorter than 19, or no card
            // is linked to the bank number.
            if (outCardNo == "")
            {
                outCardNo = cardNoCL.Decrypt(cardFullNo);
            }
            return outCardNo;
        }

        /// <summary>
        /// 根据 项目编码 获取价表信息
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public DataSet GetChargePriceByInputCode(WebServiceXmlFormEntity xmlForm)
        {
            GetHisDataObj(xmlForm);

            ZYHISDAL.COMM.IChargePriceDAL dalChargePrice = GetDALInstance<ZYHISDAL.COMM.IChargePriceDAL>();
            // Prices charge items by input code; the empty string and "0" are fixed arguments.
            DataSet parDs = dalChargePrice.SelectChargPriceDsForWebService(xmlForm.InputCode, "", "0");
            return parDs;

        }

        /// <summary>
        /// 根据 药品获取价表信息
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public DataSet GetDrugPriceByInputCode(WebServiceXmlFormEntity xmlForm)
        {
            GetHisDataObj(xmlForm);

            ZYHISDAL.Drug.IDrugPriceDAL dalChargePrice = GetDALInstance<ZYHISDAL.Drug.IDrugPriceDAL>();
            DataSet parDs = dalChargePrice.SelectDrugPriceByInputCodeForWebService(xmlForm.InputCode);
            return parDs;

        }

        /// <summary>
        ///  返回预交金实体
        /// </summary>
        /// <param name="prepayId"></param>
        /// <returns></returns>
        public OutPrepayRecord GetPrepayRecordById(decimal prepayId)
        {
            ZYHISDAL.Out.IOutPrepayRecordDAL dalOutPrepay = GetDALInstance<ZYHISDAL.Out.IOutPrepayRecordDAL>();
            // Needs no operator context; returns whatever the DAL finds for the id.
            OutPrepayRecord prepayRecord = dalOutPrepay.SelectOutPrepayRecord(prepayId);
            return prepayRecord;
        }

        /// <summary>
        /// 获取未缴费用金额
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public decimal GetUnPayAmount(WebServiceXmlFormEntity xmlForm)
        {
            GetHisDataObj(xmlForm);          
            ZYHISBLLComm.CardPayment.PatAccountBL patAccountBLL = new ZYHISBLLComm.CardPayment.PatAccountBL(hisDataObj);
            // Sums the patient's pending charge rows through PatAccountBL, keyed by outPatId.
            decimal chargeAmount = patAccountBLL.GetOutOrderChargeTmpAmount(xmlForm.outPatId);
            return chargeAmount;
        }

        /// <summary>
        /// 获取本科账户余额
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public DataSet GetUndergraduateGetAmountSet(WebServiceXmlFormEntity xmlForm)
        {
            GetHisDataObj(xmlForm);
            ZYHISBLLComm.CardPayment.PatAccountBL patAccountBLL = new ZYHISBLLComm.CardPayment.PatAccountBL(hisDataObj);
            DataSet chargeAmount = patAccountBLL.GetOutOrderChargeForUndergraduateTmpAmount(xmlForm.outPatId);
            return chargeAmount;
        }
        
        /// <summary>
        /// 添加银行日志信息
        /// </summary>
        /// <param name="InputParam"></param>
        /// <param name="OutParam"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        public bool AddBanServiceLog(string InputParam, string OutParam, string operId, string MethodName, string remark)
        {
            ZYHISDAL.IBankServiceLogDAL bankServiceLogDAL = this.GetDALInstance<ZYHISDAL.IBankServiceLogDAL>();
            bool addBanResult = bankServiceLogDAL.InsertBankServiceLog(InputParam, OutParam, operId, MethodName, remark);
            return addBanResult;
        }

        /// <summary>
        /// 添加银行结算记录
        /// </summary>
        /// <param name="outPatId"></param>
        /// <param name="bankNo"></param>
        /// <param name="TranAmount"></param>
        /// <param name="bankSeetleNo"></param>
        /// <param name="TranDate"></param>
        /// <param name="autoTranNo"></param>
        /// <param name="Remark"></param>
        /// <param name="ServiceCode"></param>
        /// <returns></returns>   
        public bool AddBanSettleRecord(decimal outPatId, string bankNo, decimal TranAmount, string bankSeetleNo, string TranDate, string autoTranNo, string Remark, string ServiceCode, string SettldId, int SettleStatus, string SettldCode)
        {
            ZYHISDAL.IBankServiceLogDAL bankServiceLogDAL = this.GetDALInstance<ZYHISDAL.IBankServiceLogDAL>();
            bool addBanResult = bankServiceLogDAL.InsertBankSettleRecord(outPatId, bankNo, TranAmount, bankSeetleNo, TranDate, autoTranNo, Remark, ServiceCode, SettldId, SettleStatus, SettldCode);
            return addBanResult;
        }

        /// <summary>
        /// 获取门诊预交金记录信息
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public DataSet GetOutPatPrepayRecord(WebServiceXmlFormEntity xmlForm)
        {
            ZYHISDAL.Out.IOutPrepayRecordDAL outPrepayRecordDAL = this.GetDALInstance<ZYHISDAL.Out.IOutPrepayRecordDAL>();
            // The end date always gets one day added and one second removed: a date-only value
            // covers that whole day, but a value at 10:00 reaches 09:59:59 of the next day.
            // Records are keyed by the form's OutPatCode.
            return outPrepayRecordDAL.SelectOutPrepayRecord(xmlForm.OutPatCode, Convert.ToDateTime( xmlForm.beginDate), Convert.ToDateTime(xmlForm.endDate).AddDays(1).AddSeconds(-1));
       }

        /// <summary>
        /// 获取住院预交金记录信息
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        public DataSet GetInPatPrepayRecord(WebServiceXmlFormEntity xmlForm)
        {
            ZYHISDAL.In.IPrepayDAL inPrepayRecordDAL = GetDALInstance<ZYHISDAL.In.IPrepayDAL>();
            // Same range rule as GetOutPatPrepayRecord; the inpatient query is also keyed by
            // OutPatCode.
            return inPrepayRecordDAL.SelectInPrepayRecord(xmlForm.OutPatCode, Convert.ToDateTime(xmlForm.beginDate), Convert.ToDateTime(xmlForm.endDate).AddDays(1).AddSeconds(-1)); 
        }

        /// <summary>
        /// 通过sql字符串获取数据
        /// </summary>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public DataSet QueryDictDsBySqlStr(string strSql)
        {
            ZYHISDAL.DICT.IDictListDAL dictListDAL = ClassBuilder.GetInstance().GetClass<ZYHISDAL.DICT.IDictListDAL>();
            // The string is passed straight to SelectDsByString and its result returned; no
            // operator context is needed.
            return dictListDAL.SelectDsByString(strSql);
        }

        /// <summary>
        /// 撤销报销结算总入口
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <param name="InvoiceIdArry"></param>
        public decimal[] RevokeNetworkSettle(WebServiceXmlFormEntity xmlForm, string[] InvoiceIdArry)
        {
            // Undoes insurance settlements invoice by invoice. For each id in InvoiceIdArry, the
            // reimbursed invoice and its original, found through RelationId, are both re-issued
            // under new ids: a negative copy of the reimbursed invoice cancels it and a positive
            // copy of the original restores it. Drug details, treatment details and payments
            // follow the same pair, and each detail group posts a matching account-book entry.
            GetHisDataObj(xmlForm);
            // One slot per input id; each is filled with the restored invoice's new id, in input
            // order.
            decimal[] invoiceId = new decimal[InvoiceIdArry.Length];
            ZYHISDAL.ICreateSerial dalCreadSerial = GetDALInstance<ZYHISDAL.ICreateSerial>();
            DateTime time = hisDataObj.DateTimeNow;

            // These DALs and business objects share the inherited transfer; the method neither
            // commits nor rolls it back, so an exception part way leaves whatever was already
            // queued to the caller's handling of that transfer.
            ZYHISDAL.Out.IOutChargeMainDAL dalOutMain = GetDALInstance<ZYHISDAL.Out.IOutChargeMainDAL>(transfer);
            ZYHISDAL.Out.IOutChargeMedDAL dalOutMed = GetDALInstance<ZYHISDAL.Out.IOutChargeMedDAL>(transfer);
            ZYHISDAL.Out.IOutChargeCureDAL dalOutCure = GetDALInstance<ZYHISDAL.Out.IOutChargeCureDAL>(transfer);
            ZYHISDAL.COMM.IOutPayRecordDAL dalOutPay = GetDALInstance<ZYHISDAL.COMM.IOutPayRecordDAL>(transfer);
            ZYHISDAL.Charge.IPatAccountRecordsDAL dalRecord = GetDALInstance<ZYHISDAL.Charge.IPatAccountRecordsDAL>(transfer);
            ZYHISBLLComm.FaceOutFee faceOutFee = new ZYHISBLLComm.FaceOutFee(transfer, hisDataObj);
            ZYHISBLLComm.CardPayment.PatAccountRecordsBL patAccountRecordsBL = new ZYHISBLLComm.CardPayment.PatAccountRecordsBL(transfer, hisDataObj);
            for (int j = 0; j < InvoiceIdArry.Length; j++)
            {
                OutChargeMain model = dalOutMain.SelectChargeMainById(Convert.ToDecimal(InvoiceIdArry[j]));
                if (model == null)
                {
                    throw new Exception("未能找到已报销的发票信息，InvoiceId：" + Convert.ToDecimal(InvoiceIdArry[j]));
                }
                OutChargeMain agoModel = dalOutMain.SelectChargeMainById(model.RelationId);
                if (agoModel == null)
                {
                    throw new Exception("未能找到原发票信息，InvoiceId：" + model.RelationId);
                }
                // The original's id is saved before its InvoiceId is replaced, because its details
                // and payments are read by this id further down.
                decimal invId = agoModel.InvoiceId;
                // Both new ids are drawn from the INVOICE_ID serial and passed through
                // Convert.ToInt32.
                model.InvoiceId = (decimal)Convert.ToInt32(dalCreadSerial.GetNewSerial("INVOICE_ID"));
                agoModel.InvoiceId = (decimal)Convert.ToInt32(dalCreadSerial.GetNewSerial("INVOICE_ID"));
                model.CreateTime = time;
                model.Amount = -model.Amount;
                model.ChangeAmount = -model.ChangeAmount;
                model.GetAmount = -model.GetAmount;
                // The negative invoice keeps the reimbursed code with a "T" prefix, so "A100"
                // becomes "TA100".
                model.InvoiceCode = "T" + model.InvoiceCode;
                // Invoice types move into reversal ranges: 1 to 399 and 2000 to 2999 get 40000
                // added (5 becomes 40005), 401 to 499 and 4001 to 4999 get 60000 (450 becomes
                // 60450), and everything else, including 400, 4000 and 0, gets 50000 (400 becomes
                // 50400).
                if ((model.InvoiceType >= 1 && model.InvoiceType < 400) || (model.InvoiceType >= 2000 && model.InvoiceType < 3000))
                {
                    model.InvoiceType = 40000 + model.InvoiceType;
                }
                else if ((model.InvoiceType >= 401 && model.InvoiceType < 500) || (model.InvoiceType > 4000 && model.InvoiceType < 5000))
                {
                    model.InvoiceType = 60000 + model.InvoiceType;
                }
                else { model.InvoiceType = 50000 + model.InvoiceType; }
                model.MedInsuranceAmount = -model.MedInsuranceAmount;
                model.OperatorDeptId = hisDataObj.DeptId;
                model.OperatorId = hisDataObj.UserSysId;
                model.PreferentialAmount = -model.PreferentialAmount;
                model.ReceiverAmount = -model.ReceiverAmount;
                // Both new headers point RelationId at the reimbursed invoice being revoked.
                model.RelationId = Convert.ToDecimal(InvoiceIdArry[j]);
                model.ReprintCount = 0;
                // Tally fields get the same fixed date and -1 serials that new prepay records in
                // this class get; SettleTime and PRINT_TIME end up as the current time.
                model.TallyTime = DateTime.ParseExact("2000-01-01", "yyyy-MM-dd", null);
                model.TallyTimeDept = DateTime.ParseExact("2000-01-01", "yyyy-MM-dd", null);
                model.TallyTimeFinance = DateTime.ParseExact("2000-01-01", "yyyy-MM-dd", null);
                model.SettleTime = DateTime.ParseExact("2000-01-01", "yyyy-MM-dd", null);
                model.SettleTime = hisDataObj.DateTimeNow;
                model.NetworkBillNo = "";
                model.TallySerial = -1;
                model.TallySerialDept = -1;
                model.TallySerialFinance = -1;
                model.PRINT_TIME = hisDataObj.DateTimeNow;
                if (dalOutMain.InsertOutChargeMain(model) <= 0)
                {
                    throw new Exception("发票冲0出错(写入负发票主表出错)");
                }
                agoModel.CreateTime = time;
                // The restored original is written as InvoiceType 1 whatever its previous type
                // was.
                agoModel.InvoiceType = 1;
                agoModel.OperatorDeptId = hisDataObj.DeptId;
                agoModel.OperatorId = hisDataObj.UserSysId;
                agoModel.RelationId = Convert.ToDecimal(InvoiceIdArry[j]);
                agoModel.ReprintCount = 0;
                agoModel.TallyTime = DateTime.ParseExact("2000-01-01", "yyyy-MM-dd", null);
                agoModel.TallyTimeDept = DateTime.ParseExact("2000-01-01", "yyyy-MM-dd", null);
                agoModel.TallyTimeFinance = DateTime.ParseExact("2000-01-01", "yyyy-MM-dd", null);
                agoModel.SettleTime = DateTime.ParseExact("2000-01-01", "yyyy-MM-dd", null);
                agoModel.SettleTime = hisDataObj.DateTimeNow;
                agoModel.NetworkBillNo = "";
                agoModel.TallySerial = -1;
                agoModel.TallySerialDept = -1;
                agoModel.TallySerialFinance = -1;
                agoModel.PRINT_TIME = hisDataObj.DateTimeNow;
                if (dalOutMain.InsertOutChargeMain(agoModel) <= 0)
                {
                    throw new Exception("还原原发票出错！");
                }
                #region 药品
                // The reimbursed invoice's drug rows are copied into the negative invoice with
                // amount, insurance, discount and quantity negated, each under a new detail id,
                // and marked as undone.
                IList<OutChargeMed> outMedList = dalOutMed.SelectOutChargeMedsByInvoiceId(Convert.ToDecimal(InvoiceIdArry[j]));
                decimal totalAmount = 0;
                string invoDeta = "";
                for (int i = 0; i < outMedList.Count; i++)
                {
                    // totalAmount sums the amounts before negation: rows of 10 and 20 give 30, and
                    // the account entry below gets CreditAmount -30.
                    totalAmount = totalAmount + outMedList[i].Amount; //统计账本中账
                    outMedList[i].Amount = -outMedList[i].Amount;
                    outMedList[i].GetAmount = -outMedList[i].GetAmount;
                    outMedList[i].InvoiceDetailId = (decimal)Convert.ToInt32(dalCreadSerial.GetNewSerial("INVOICE_DETAIL_ID"));
                    outMedList[i].InvoiceId = model.InvoiceId;
                    outMedList[i].IsUndo = true;
                    outMedList[i].MedInsuranceAmount = -outMedList[i].MedInsuranceAmount;
                    outMedList[i].PreferentialAmount = -outMedList[i].PreferentialAmount;
                    outMedList[i].Quantity = -outMedList[i].Quantity;
                    outMedList[i].SetCount = outMedList[i].SetCount;
                    outMedList[i].CreateTime = time;

                    // invoDeta collects the new detail ids as a comma list, such as "101,102,103",
                    // for the account entry.
                    if (i == 0)
                    {
                        invoDeta = invoDeta + outMedList[i].InvoiceDetailId.ToString();
                    }
                    else
                    {
                        invoDeta = invoDeta + "," + outMedList[i].InvoiceDetailId.ToString();
                    }
                    if (!dalOutMed.InsertNewOutChargeMed(outMedList[i]))
                    {
                        throw new Exception("发票冲0出错(写入负发票药品明细表出错)");
                    }
                }
                if (outMedList.Count > 0)
                {
                    // The account entry is based on the record referenced by the first drug row,
                    // with the credit set to the reversed total and Balance 0 before
                    // AddPatAccountRecordsByConsumption stores it.
                    ZYHISModel.COMM.PatAccountRecords model0 = dalRecord.SelectPatAccountRecordsById(outMedList[0].AccountRecordsId);
                    model0.CreditAmount = -1 * totalAmount;
                    model0.Balance = 0;
                    patAccountRecordsBL.AddPatAccountRecordsByConsumption(model0, invoDeta);
                }

                // The original invoice's drug rows are copied unchanged into the restored invoice
                // under new detail ids and marked as not undone; rows of 10 and 20 give
                // totalAmount2 30 and CreditAmount -30.
                IList<OutChargeMed> outMedList2 = dalOutMed.SelectOutChargeMedsByInvoiceId(invId);
                decimal totalAmount2 = 0;
                string invoDeta2 = "";
                for (int i = 0; i < outMedList2.Count; i++)
                {
                    outMedList2[i].Amount = outMedList2[i].Amount;
                    outMedList2[i].GetAmount = outMedList2[i].GetAmount;
                    outMedList2[i].InvoiceDetailId = (decimal)Convert.ToInt32(dalCreadSerial.GetNewSerial("INVOICE_DETAIL_ID"));
                    outMedList2[i].InvoiceId = agoModel.InvoiceId;
                    outMedList2[i].IsUndo = false;
                    outMedList2[i].MedInsuranceAmount = outMedList2[i].MedInsuranceAmount;
                    outMedList2[i].PreferentialAmount = outMedList2[i].PreferentialAmount;
                    outMedList2[i].Quantity = outMedList2[i].Quantity;
                    outMedList2[i].SetCount = outMedList2[i].SetCount;
                    outMedList2[i].CreateTime = time;
                    totalAmount2 = totalAmount2 + outMedList2[i].Amount; //统计账本中账
                    if (i == 0)
                    {
                        invoDeta2 = invoDeta2 + outMedList2[i].InvoiceDetailId.ToString();
                    }
                    else
                    {
                        invoDeta2 = invoDeta2 + "," + outMedList2[i].InvoiceDetailId.ToString();
                    }
                    if (!dalOutMed.InsertNewOutChargeMed(outMedList2[i]))
                    {
                        throw new Exception("还原原发票药品明细表出错");
                    }
                }
                if (outMedList2.Count > 0)
                {
                    ZYHISModel.COMM.PatAccountRecords model2 = dalRecord.SelectPatAccountRecordsById(outMedList2[0].AccountRecordsId);
                    model2.CreditAmount = -1 * totalAmount2;
                    model2.Balance = 0;
                    patAccountRecordsBL.AddPatAccountRecordsByConsumption(model2, invoDeta2);
                }
                #endregion
                #region 诊疗
                decimal curTtotalAmount = 0;
                string cureInvoDeta = "";
                // Treatment rows of the reimbursed invoice are negated onto the negative invoice
                // as the drug rows were; curTtotalAmount is summed from the negated amounts.
                IList<OutChargeCure> outMedList3 = dalOutCure.SelectOutChargeCuresByInvoiceId(Convert.ToDecimal(InvoiceIdArry[j]));
                for (int i = 0; i < outMedList3.Count; i++)
                {
                    outMedList3[i].Amount = -outMedList3[i].Amount;
                    outMedList3[i].GetAmount = -outMedList3[i].GetAmount;
                    outMedList3[i].InvoiceDetailId = (decimal)Convert.ToInt32(dalCreadSerial.GetNewSerial("INVOICE_DETAIL_ID"));
                    outMedList3[i].InvoiceId = model.InvoiceId;
                    outMedList3[i].IsUndo = true;
                    outMedList3[i].MedInsuranceAmount = -outMedList3[i].MedInsuranceAmount;
                    outMedList3[i].PreferentialAmount = -outMedList3[i].PreferentialAmount;
                    outMedList3[i].Quantity = -outMedList3[i].Quantity;
                    outMedList3[i].CreateTime = time;
                    curTtotalAmount += outMedList3[i].Amount;
                    if (i == 0)
                    {
                        cureInvoDeta = cureInvoDeta + outMedList3[i].InvoiceDetailId.ToString();
                    }
                    else
                    {
                        cureInvoDeta = cureInvoDeta + "," + outMedList3[i].InvoiceDetailId.ToString();
                    }
                    // Treatment rows are inserted through FaceOutFee.AddNewOutChargeCure, while
                    // the cure DAL is only used for reading.
                    if (!faceOutFee.AddNewOutChargeCure(outMedList3[i]))
                    {
                        throw new Exception("发票冲0出错(写入负发票医疗项目明细表出错)");
                    }
                }
                if (outMedList3.Count > 0)
                {
                    ZYHISModel.COMM.PatAccountRecords model3 = dalRecord.SelectPatAccountRecordsById(outMedList3[0].AccountRecordsId);
                    model3.CreditAmount = -1 * curTtotalAmount;
                    model3.Balance = 0;
                    patAccountRecordsBL.AddPatAccountRecordsByConsumption(model3, cureInvoDeta);
                }

                decimal curTtotalAmount1 = 0;
                string cureInvoDeta1 = "";
                // The original's treatment rows are copied unchanged into the restored invoice,
                // mirroring the drug section.
                IList<OutChargeCure> outMedList30 = dalOutCure.SelectOutChargeCuresByInvoiceId(invId);
                for (int i = 0; i < outMedList30.Count; i++)
                {
                    outMedList30[i].Amount = outMedList30[i].Amount;
                    outMedList30[i].GetAmount = outMedList30[i].GetAmount;
                    outMedList30[i].InvoiceDetailId = (decimal)Convert.ToInt32(dalCreadSerial.GetNewSerial("INVOICE_DETAIL_ID"));
                    outMedList30[i].InvoiceId = agoModel.InvoiceId;
                    outMedList30[i].IsUndo = false;
                    outMedList30[i].MedInsuranceAmount = outMedList30[i].MedInsuranceAmount;
                    outMedList30[i].PreferentialAmount = outMedList30[i].PreferentialAmount;
                    outMedList30[i].Quantity = outMedList30[i].Quantity;
                    outMedList30[i].CreateTime = time;
                    curTtotalAmount1 += outMedList30[i].Amount;
                    if (i == 0)
                    {
                        cureInvoDeta1 = cureInvoDeta1 + outMedList30[i].InvoiceDetailId.ToString();
                    }
                    else
                    {
                        cureInvoDeta1 = cureInvoDeta1 + "," + outMedList30[i].InvoiceDetailId.ToString();
                    }
                    if (!faceOutFee.AddNewOutChargeCure(outMedList30[i]))
                    {
                        throw new Exception("还原原发票医疗明细表出错");
                    }
                }
                if (outMedList30.Count > 0)
                {
                    ZYHISModel.COMM.PatAccountRecords model30 = dalRecord.SelectPatAccountRecordsById(outMedList30[0].AccountRecordsId);
                    model30.CreditAmount = -1 * curTtotalAmount1;
                    model30.Balance = 0;
                    patAccountRecordsBL.AddPatAccountRecordsByConsumption(model30, cureInvoDeta1);
                }

                #endregion
                #region 支付
                // Payment rows of the reimbursed invoice are negated onto the negative invoice;
                // AutoId is reset to 0 on each copy and the creation time taken from the new
                // header.
                IList<OutPayRecord> outPayList = dalOutPay.SelectOutPayRecordList(Convert.ToDecimal(InvoiceIdArry[j]));
                for (int i = 0; i < outPayList.Count; i++)
                {
                    outPayList[i].Amount = -outPayList[i].Amount;
                    outPayList[i].AutoId = 0;
                    outPayList[i].CreateTime = model.CreateTime;
                    outPayList[i].InvoiceId = model.InvoiceId;
                    if (!dalOutPay.InsertNewOutPayRecord(outPayList[i]))
                    {
                        throw new Exception("发票冲0出错(写入负发票支付信息出错)");
                    }
                }


                // The original's payment rows are copied unchanged onto the restored invoice; a
                // failed insert here reports the same message as the negative copy.
                IList<OutPayRecord> outPayList1 = dalOutPay.SelectOutPayRecordList(invId);
                for (int i = 0; i < outPayList1.Count; i++)
                {
                    outPayList1[i].Amount = outPayList1[i].Amount;
                    outPayList1[i].AutoId = 0;
                    outPayList1[i].CreateTime = model.CreateTime;
                    outPayList1[i].InvoiceId = agoModel.InvoiceId;
                    if (!dalOutPay.InsertNewOutPayRecord(outPayList1[i]))
                    {
                        throw new Exception("发票冲0出错(写入负发票支付信息出错)");
                    }

                }

                #endregion

                invoiceId[j] = agoModel.InvoiceId;
            }
            return invoiceId;
        }

        /// <summary>
        /// Answers whether a prepayment with this business number already exists for the patient:
        /// source 0 checks inpatient prepayments and any other value checks outpatient ones. With
        /// no inherited transfer a temporary one is created and executed at the end; an inherited
        /// transfer is left for its owner.
        /// </summary>
        public bool IsExistPrepayRecord(decimal PatId,string bussinessNo,int source)
        {
            ZYUtilTools.ITransfer transfer;
            if (base.transfer == null)
            {
                transfer = new ZYUtilTools.Transfer();
            }
            else 
            {
                transfer = base.transfer;
            }
            bool isExist = true;
            if (source == 0) //住院
            {
                ZYHISDAL.In.IPrepayDAL dalPrepay = GetDALInstance<ZYHISDAL.In.IPrepayDAL>(transfer);
                isExist = dalPrepay.IsExistPrepayRecord(PatId, bussinessNo);
            }
            else //门诊
            {
                ZYHISDAL.Out.IOutPrepayRecordDAL dalPrepay = GetDALInstance<ZYHISDAL.Out.IOutPrepayRecordDAL>();
                isExist = dalPrepay.IsExistPrepayRecord(PatId, bussinessNo);
            }
            if (base.transfer == null)
            {
                transfer.ExecuteAll();
            }
            return isExist;
        }

        /// <summary>
        /// 根据支付业务号获取支付记录信息
        /// </summary>
        /// <param name="bussinessNo"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public DataSet QueryPrepayRecord(string bussinessNo, int source)
        {
            // Same transfer handling and source switch as IsExistPrepayRecord, returning the
            // matching prepay records by business number.
            ZYUtilTools.ITransfer transfer;
            if (base.transfer == null)
            {
                transfer = new ZYUtilTools.Transfer();
            }
            else
            {
                transfer = base.transfer;
            }
            DataSet ds = null;
            if (source == 0) //住院
            {
                ZYHISDAL.In.IPrepayDAL dalPrepay = GetDALInstance<ZYHISDAL.In.IPrepayDAL>(transfer);
                ds = dalPrepay.QueryPrepayRecord(bussinessNo);
            }
            else //门诊
            {
                ZYHISDAL.Out.IOutPrepayRecordDAL dalPrepay = GetDALInstance<ZYHISDAL.Out.IOutPrepayRecordDAL>();
                ds = dalPrepay.QueryPrepayRecord(bussinessNo);
            }
            if (base.transfer == null)
            {
                transfer.ExecuteAll();
            }
            return ds;
        }

        /// <summary>
        /// 查询银行结算记录
        /// </summary>
        /// <param name="outPatId"></param>
        /// <param name="bankSeetleNo"></param>
        /// <returns></returns>
        public DataSet SelectBanSettleRecord(decimal outPatId, string bankSeetleNo)
        {
            ZYHISDAL.IBankServiceLogDAL bankServiceLogDAL = this.GetDALInstance<ZYHISDAL.IBankServiceLogDAL>();
            DataSet ds = bankServiceLogDAL.SelectBanSettleRecord(outPatId, bankSeetleNo);
            return ds;
        }

        public bool UpdateBanSettleRecord(decimal outPatId, string bankNo, decimal TranAmount, string bankSeetleNo, string SettldId, int SettleStatus, string SettldCode)
        {
            ZYHISDAL.IBankServiceLogDAL bankServiceLogDAL = this.GetDALInstance<ZYHISDAL.IBankServiceLogDAL>();
            bool isSuccess = bankServiceLogDAL.UpdateBanSettleRecord(outPatId, bankNo, TranAmount, bankSeetleNo, SettldId, SettleStatus, SettldCode);
            return isSuccess;
        }

        /// <summary>
        /// 预交金作废
        /// </summary>
        /// <param name="outPrepayId"></param>
        /// <param name="patId"></param>
        /// <param name="operatorId"></param>
        /// <returns></returns>
        public string RechargeCancellation(decimal outPrepayId, decimal patId, string operatorId)
        {
            // Cancels an outpatient card-account prepayment and always answers with an XML
            // response whose Status is 1 on success and 2 otherwise. It checks the operator,
            // refuses records that are already reversals or belong to another patient, and posts a
            // reversing recharge only when the account balance still covers the original amount.
            string msg = string.Empty;
            // A new context is built only when the instance has none, and UserSysId is set from
            // operatorId only then; hospital and department are refreshed from the operator below
            // either way.
            if (this.hisDataObj == null)
            {
                hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                hisDataObj.UserSysId = operatorId;
            }
            FaceCash faceCash = new FaceCash(hisDataObj);
            try
            {
                //根据预交金记录ID查询费用记录表
                /**********************************/
                // 检查操作员信息
                /*************************************/
                ZYHISBLLComm.ISystemUserBL sysUser = new ZYHISBLLComm.SystemUserBL(hisDataObj);
                ZYHISModel.SystemUser systemUser = sysUser.GetSystemUserById(operatorId);
                if (systemUser == null) msg = "操作员编号错误,";
                hisDataObj.HospitalId = systemUser.HospitalId;
                hisDataObj.DeptId = systemUser.DeptId;


                /*************************************/
                // 检查是否能够作废
                /*************************************/
                ZYHISBLLComm.CardPayment.PatAccountBL patAccountBLL = new ZYHISBLLComm.CardPayment.PatAccountBL(hisDataObj);
                ZYHISModel.COMM.PatAccount patAccount = patAccountBLL.GetPatAccount(patId);

                ZYHISBLLMZSK.Charge.CardRechargeBL cardRechargeBLL = new ZYHISBLLMZSK.Charge.CardRechargeBL(hisDataObj);
                ZYHISModel.OutPrepayRecord outPrepayRecord = cardRechargeBLL.GetOutPrepayRecord(outPrepayId);

                if (outPrepayRecord != null)
                {
                    // Type 4 is the reversal type this method writes, so a record created by an
                    // earlier cancellation cannot be cancelled again.
                    if (outPrepayRecord.PrepayType == 4)
                    {
                        msg = "此预交金记录编号：" + outPrepayId + "不可作废";
                        //缴费记录中已经被冲账
                    }
                    else if (outPrepayRecord.PatId != patId)
                    {
                        msg = "患者编号：" + patId + "错误";
                        //缴费记录不属于该患者
                    }
                    else
                    {

                        /***************************************************/
                        //  调用业务层
                        /***************************************************/
                        List<OutPrepayPaymentRecord> outPPRs = new List<OutPrepayPaymentRecord>();
                        OutPrepayRecord opr = new OutPrepayRecord();
                        opr.PatId = patId;
                        opr.CardId = outPrepayRecord.CardId;
                        opr.HospitalId = hisDataObj.HospitalId;
                        opr.PrepayType = 4;//退费
                        opr.PrepayProp = outPrepayRecord.PrepayProp;
                        opr.CreateTime = hisDataObj.DateTimeNow;
                        // The reversal negates the original amount (100 becomes -100), keeps the
                        // original cashier, card and fund property, and links back through
                        // PrepayIdBack.
                        opr.Amount = -outPrepayRecord.Amount;
                        opr.CasherId = outPrepayRecord.CasherId;
                        opr.CasherDeptId = hisDataObj.DeptId;
                        opr.IsSettle = false;
                        opr.PrepayIdBack = outPrepayId;
                        opr.TallyTime = Convert.ToDateTime("2000-01-01");
                        opr.TallySerial = -1;
                        opr.TallySerialDept = -1;
                        opr.TallyTimeDept = Convert.ToDateTime("2000-01-01");
                        opr.TallyTimeFinance = Convert.ToDateTime("2000-01-01");
                        opr.TallySerialFinance = -1;
                        opr.WorkStationId = hisDataObj.WorkStationId;
                        opr.PatAccountId = patAccount.PatAccountId;
                        //增加账本
                        ZYHISBLLComm.CardPayment.ParamAddPatAccountRecords parAddPatAccountRecords = new ZYHISBLLComm.CardPayment.ParamAddPatAccountRecords();
                        parAddPatAccountRecords.PatId = patId;
                        parAddPatAccountRecords.Amount = opr.Amount;
                        parAddPatAccountRecords.AmountProp = opr.PrepayProp;
                        parAddPatAccountRecords.CardId = opr.CardId;
                        // The account entry reuses the original record's prepay type as its
                        // AmountType.
                        parAddPatAccountRecords.AmountType = outPrepayRecord.PrepayType;

                        OutPrepayPaymentRecord outppr = new OutPrepayPaymentRecord();
                        cardRechargeBLL = new ZYHISBLLMZSK.Charge.CardRechargeBL(hisDataObj);
                        DataSet dsPrepayRecord = cardRechargeBLL.GetOutPrepayRecordDs(outPrepayId);

                        // The payment side is rebuilt from the first row of the original's payment
                        // data, with its amount negated.
                        outppr.PayTypeId = int.Parse(dsPrepayRecord.Tables[0].Rows[0]["PAY_TYPE_ID"].ToString());
                        outppr.CardCode = dsPrepayRecord.Tables[0].Rows[0]["CARD_CODE"].ToString(); ;
                        outppr.Amount = -1 * decimal.Parse(dsPrepayRecord.Tables[0].Rows[0]["AMOUNT"].ToString());
                        outppr.CreateTime = hisDataObj.DateTimeNow;
                        outppr.BusinessNo = dsPrepayRecord.Tables[0].Rows[0]["BUSINESS_NO"].ToString();
                        outPPRs.Add(outppr);
                        // -500 marks that the recharge was not attempted: with a balance of 80 and
                        // an original amount of 100 no call is made and the reply is the
                        // insufficient-balance message.
                        decimal retId = -500;
                        if (patAccount.Balance >= outPrepayRecord.Amount)
                        {
                            retId = faceCash.ExCardRecharge(outPPRs, opr, parAddPatAccountRecords);
                        }
                        // Success is judged by the returned id being greater than the cancelled
                        // record's id; any other returned value is a failure.
                        if (retId > outPrepayId)
                        {
                            msg = "作废成功";
                        }
                        else if (retId == -500)
                        {
                            msg = "账号余额不足，不支持作废";
                        }
                        else
                        {
                            msg = "作废失败";
                        }
                    }
                }
                else
                {
                    msg = "没有此编号：" + outPrepayId + "的预交金记录表";
                }
            }
            catch (Exception e)
            {
                // Exception text is appended to any message already set, such as the operator-id
                // notice.
                msg += e.Message;
            }
            StringBuilder resultStr = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><Response><Header>");
            // The status is derived from the message text: only a message containing the success
            // phrase yields Status 1.
            if (msg.Contains("作废成功"))
                resultStr.Append(" <Status>1</Status>");
            else
            {
                resultStr.Append(" <Status>2</Status>");
            }
            // The operation time in the response comes from the machine clock via DateTime.Now,
            // not from hisDataObj's time.
            resultStr.Append("<ResultMsg>" + msg + "</ResultMsg><HisOpTime>" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "</HisOpTime>");
            resultStr.Append("</Header><Body></Body></Response>");
            return resultStr.ToString();
        }

        /// <summary>
        /// Records a cash-payment trade on one Transfer: a new order with a serial id and a code
        /// built from the current time plus GetTradeCode, one pay record per item in TradePayList,
        /// and a link from each id in invoiceMainIds to the order. Any failure rolls back and
        /// rethrows.
        /// </summary>
        public bool AddTradeInfoForCash(WebServiceXmlFormEntity xmlForm)
        {
            bool ret = false;
            this.GetHisDataObj(xmlForm);

            ZYUtilTools.Transfer tran = new ZYUtilTools.Transfer();
            ZYHISDAL.Out.ITradeOrderDAL dalTradeOrder = GetDALInstance<ZYHISDAL.Out.ITradeOrderDAL>(tran);
            ZYHISDAL.Out.ITradePayRecordDAL dalTradePay = GetDALInstance<ZYHISDAL.Out.ITradePayRecordDAL>(tran);
            // The serial DAL is not bound to tran, so drawing ids is not part of the queued work.
            ZYHISDAL.ICreateSerial dalCreateSerial = ZYHISDAL.ClassBuilder.GetInstance().Factory.GetDALInstance<ZYHISDAL.ICreateSerial>();

            ZYHISBLLMZSK.Invoice.GetTradeCodeBL blGetTradeCode = new ZYHISBLLMZSK.Invoice.GetTradeCodeBL(hisDataObj, tran);
            try
            {
                xmlForm.TradeOrder.TradeId = dalCreateSerial.GetNewSerial("MZ_TRADE_ID");
                // The code is the current time as 14 digits in yyyyMMddHHmmss form, followed by
                // whatever GetTradeCode returns.
                xmlForm.TradeOrder.TradeCode = hisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss") + blGetTradeCode.GetTradeCode();

                ret = dalTradeOrder.InsertTradeOrder(xmlForm.TradeOrder);
                if (!ret)
                {
                    throw new Exception("插入订单主表信息失败！");
                }

                foreach (TradePayRecord payRecord in xmlForm.TradePayList)
                {
                    payRecord.TradeId = xmlForm.TradeOrder.TradeId;
                    payRecord.TradePayId = dalCreateSerial.GetNewSerial("TRADE_PAY_ID");
                    ret = dalTradePay.InsertTradePayRecord(payRecord);
                    if (!ret)
                    {
                        throw new Exception("插入订单支付记录信息失败！");
                    }
                }

                if (xmlForm.invoiceMainIds != null && xmlForm.invoiceMainIds.Length > 0)
                {
                    foreach (decimal detailId in xmlForm.invoiceMainIds)
                    {
                        // Each id in invoiceMainIds is treated as an invoice detail id when
                        // linking to the trade.
                        ret = dalTradeOrder.UpdateTradeIdForInvoiceDetailId(detailId, xmlForm.TradeOrder.TradeId);
                        if (!ret)
                        {
                            throw new Exception("更新发票明细与订单关系失败！");
                        }
                    }
                }

                // ret is true here whenever every insert and link succeeded, since each false
                // already threw; with no pay records and no invoice ids it still holds the order
                // insert's result.
                if (ret)
                {
                    ret = tran.ExecuteAll();
                    if (!ret)
                    {
                        // A failed commit is thrown so the catch rolls back and passes the error
                        // on.
                        throw new Exception("提交事务失败！");
                    }
                }
            }
            catch (Exception ex)
            {
                tran.RollbackTran();
                throw ex;
            }

            return ret;
        }

        /// <summary>
        /// 获取日对账数据
        /// </summary>
        /// <param name="BTime"></param>
        /// <param name="ETime"></param>
        /// <param name="BillType"></param>
        /// <param name="HospitalId"></param>
        /// <returns></returns>
        public DataSet SelectInvoiceInfoByConditions(string BTime, string ETime, string BillType, string HospitalId)
        {
            ZYHISDAL.IBankServiceLogDAL bankServiceLogDAL = this.GetDALInstance<ZYHISDAL.IBankServiceLogDAL>();
            // Needs no operator context; the four filters are passed through as strings.
            DataSet ds = bankServiceLogDAL.SelectInvoiceInfoByConditions(BTime, ETime, BillType, HospitalId);
            return ds;
        }

    }
}

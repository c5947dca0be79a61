/*
 * Serves a web endpoint that reads the request's "type" query value and, for each of three values,
 * reads a JSON body, runs one handler and writes that handler's result object back as JSON.
 * Patient lookup resolves a card number or identity-card number to an outpatient ID. Patient
 * creation builds a patient and card record, or only a card for an existing patient, on one
 * Transfer that is committed with ExecuteAll or rolled back. Admission application inserts one
 * admission request the same way. Type-3 card numbers arrive encrypted and are decrypted with
 * CardNoEncryptForMobile before use; creation re-encrypts them in its reply.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ZYHISBLLComm;
using System.Data;
using ZYHISBLLComm.Out;
using ZYUtilTools;
using ZYHISModel;
using ZYHISBLLComm.DICT;
using ZYHISBLLAdmin;
using ZYHISBLLComm.FLYCOO;

namespace HISWebService.CybeNixService
{
    /// <summary>
    /// PatMTCApi 的摘要说明
    /// 诊毕通项目通用数据接口
    /// </summary>
    public class PatMTCApi : AbstractReSubWeb
    {
        /// <summary>
        /// 界面load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // The three type values below are compared as exact, case-sensitive strings; any
                // other value, or no value, matches no branch and writes no response.
                string queryType = Request.QueryString["type"];

                #region 查询患者信息
                //查询患者信息
                if (queryType == "queryPatInfo")
                {
                    //获取入参，传入的是加密的卡号
                    patQueryInfo inValue =
                        HttpJsonTools.HttpJsonHelper.GetInstanceFromRequest<patQueryInfo>(Request, false);

                    // Lookup failures raised inside GetOutPatId's try come back as a result object
                    // with isSuccess "0" and a message rather than as an exception.
                    patQueryResult queryResult = this.GetOutPatId(inValue);
                    //返回请求结果
                    HttpJsonTools.HttpJsonHelper.SendObjectToResponse(queryResult, Response);
                }
                #endregion

                #region 生成患者信息
                //创建门诊账户
                if (queryType == "CreatOutPatInfo")
                {
                    //获取入参，传入的是加密的卡号
                    patCreateInfo inValue =
                        HttpJsonTools.HttpJsonHelper.GetInstanceFromRequest<patCreateInfo>(Request, false);
                    #region
                    if (inValue == null)
                    {
                        inValue = new patCreateInfo();
                        inValue.address = "sdjn";
                        inValue.birthDate = "1988-09-09";
                        inValue.cardNo = "1222231";
                        inValue.cardType = "1";
                        inValue.chargeClassId = "1";
                        inValue.city = "济宁市";
                        inValue.company = "";
                        inValue.country = "中国";
                        inValue.idCardNo = "";
                        inValue.nationId = "37";
                        inValue.nativePlace = "";
                        inValue.outPatId = "-1";
                        inValue.patContacts = "";
                        inValue.patName = "测试张三";
                        inValue.postCode = "";
                        inValue.province = "山东省";
                        inValue.sex = "0";
                        inValue.telphone = "12332112332";
                        inValue.town = "";
                        inValue.userSysId = "10000001";
                    }
                    #endregion
                    // CreatOutPatInfo commits or rolls back its own Transfer, so this branch only
                    // forwards the outcome.
                    patCreateResult createResult = this.CreatOutPatInfo(inValue);
                    //返回请求结果
                    HttpJsonTools.HttpJsonHelper.SendObjectToResponse(createResult, Response);
                }
                #endregion

                #region 申请住院
                //申请住院
                if (queryType == "ApplyInHos")
                {
                    // This branch reads the raw body string first and deserializes it in a
                    // separate step, while the other two branches deserialize straight from the
                    // request.
                    string inJsonStr = HttpJsonTools.HttpJsonHelper.GetStringFromRequest(Request, true);

                    HttpJsonTools.HttpWebRequestHelper webRequest = new HttpJsonTools.HttpWebRequestHelper("");
                    ApplyInHosInfo inValue = HttpJsonTools.JsonHelper.DeserializeJsonToObject<ApplyInHosInfo>(inJsonStr);

                    // A non-numeric or null outPatId, diagnoSis_Id or prepay_Amount comes back as
                    // isSuccess "0" with a "参数错误:" message.
                    ApplyInHosResult createResult = this.ApplicationhospitalizedAdd(inValue);
                    //返回请求结果
                    HttpJsonTools.HttpJsonHelper.SendObjectToResponse(createResult, Response);
                }
                #endregion
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 根据卡号，卡类型，身份证号查询患者ID
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public patQueryResult GetOutPatId(patQueryInfo inValue)
        {
            string cardNo = "";
            // Card type defaults to 1 and is replaced only when the request sends a non-empty
            // cardType.
            int cardType = 1;
            string idCardNo = "";

            // -1 marks "not found" for each lookup below, and it is also the ID returned when
            // neither lookup matches.
            decimal tmp_outPatIdCard = decimal.MinusOne;
            decimal tmp_outPatIdIdCard = decimal.MinusOne;
            decimal tmp_outPatId = decimal.MinusOne;

            //返回入参
            patQueryResult queryResult = new patQueryResult();

            // Used only for card type 3, whose card numbers are sent encrypted.
            ICardNoEncrypt cardNoEncrypt = new CardNoEncryptForMobile();

            // Built without a HISDataObj and used here only for the two ID lookups.
            OutPatBL comm = new OutPatBL((HISDataObj)null);

            try
            {
                #region 入参格式检查
                // A null inValue or a non-numeric cardType such as "abc" throws here and is
                // rethrown with a "参数错误:" prefix, which the outer catch turns into errMsg.
                try
                {
                    cardNo = inValue.cardNo;
                    if (inValue.cardType != "")
                        cardType = Convert.ToInt32(inValue.cardType);
                    idCardNo = inValue.idCardNo;
                }
                catch (Exception ee)
                {
                    throw new Exception("参数错误:" + ee.Message);
                }

                // At least one identifier is required; when both are empty, the request fails
                // before any lookup.
                if (cardNo == "" && idCardNo == "")
                {
                    throw new Exception("参数错误:卡号与身份证号不能同时为空！");
                }
                #endregion

                //**解密
                if (cardType == 3 && cardNo != "")
                {
                    // Decrypt returning "" means the input did not fit the encryption format, so
                    // the request is rejected instead of being looked up with an empty number.
                    cardNo = cardNoEncrypt.Decrypt(cardNo);
                    if (cardNo == "")
                    {
                        throw new Exception("输入卡号错误，不符合加密规则");
                    }
                }

                if (cardNo != "")
                {
                    // The card lookup uses the plain (decrypted if type 3) number together with
                    // the card type.
                    tmp_outPatIdCard = comm.GetOutPatIdByCardNo(cardNo, cardType);
                }

                if (idCardNo != "")
                {
                    tmp_outPatIdIdCard = comm.GetOutPatIdByIDCard(idCardNo);
                }

                //判断患者编号
                if (tmp_outPatIdCard == decimal.MinusOne && tmp_outPatIdIdCard == decimal.MinusOne)
                {
                    // Neither lookup matched, yet the result still reports isSuccess "1" with
                    // outPatId "-1", so callers must check the ID, not isSuccess, to know whether
                    // the patient exists.
                    tmp_outPatId = decimal.MinusOne;
                }
                else
                {
                    // The identity-card match takes priority: a card lookup of 1001 and an
                    // identity-card lookup of 2002 give 2002, while card 1001 with identity-card
                    // -1 gives 1001.
                    if (tmp_outPatIdIdCard != decimal.MinusOne)
                    {
                        tmp_outPatId = tmp_outPatIdIdCard;
                    }
                    else
                    {
                        if (tmp_outPatIdCard != decimal.MinusOne)
                        {
                            tmp_outPatId = tmp_outPatIdCard;
                        }
                    }
                }

                //返回结果
                queryResult.isSuccess = "1";
                queryResult.errMsg = "";
                queryResult.outPatId =tmp_outPatId.ToString();
            }
            catch (Exception ee)
            {
                //返回异常
                queryResult.isSuccess = "0";
                // On failure only isSuccess and errMsg are set; outPatId keeps patQueryResult's
                // initial value.
                queryResult.errMsg = ee.Message;
            }

            return queryResult;
        }

        /// <summary>
        /// 性别代码与名称对照表
        /// </summary>
        /// <param name="sexName"></param>
        /// <returns></returns>
        public int ExchangeSex(string sexName)
        {
            // -1 is returned when no dictionary row matches.
            int sex = -1;
            ZYHISDAL.DICT.IDictListDAL DictListDAL = ZYHISDAL.ClassBuilder.GetInstance().GetClass<ZYHISDAL.DICT.IDictListDAL>();
            // The whole sex dictionary is read on every call; CreatOutPatInfo calls this once per
            // new patient.
            DataSet dsSex = DictListDAL.SelectAllSex();
            foreach (DataRow dr in dsSex.Tables[0].Rows)
            {
                // Matching is by substring, and the first matching row in table order wins; an
                // empty sexName matches the first row because IndexOf("") returns 0.
                if (dr["SEX_NAME"].ToString().IndexOf(sexName) >= 0)
                {
                    sex= Convert.ToInt32(dr["SEX_ID"]);
                    break;
                }
            }
            return sex;
        }

        /// <summary>
        /// 添加一条患者数据
        /// </summary>
        /// <param name="inValue">患者参数</param>
        /// <returns></returns>
        public patCreateResult CreatOutPatInfo(patCreateInfo inValue)
        {
            // The business objects below are given this Transfer; ExecuteAll runs their work at
            // the end, and the outer catch rolls it back on any failure inside the try.
            ITransfer tran = new Transfer();
            //返回结果
            patCreateResult result = new patCreateResult();
            //患者档案
            OutPAT entityOutPat = new OutPAT();
            //门诊卡片
            OutCards entityOutCard = new OutCards();
            string cardNo = "";
            string outPatId = "-1";
            bool flage =false;
            //生成新卡片流水号
            ZYHISDAL.ICreateSerial iCreateSerialTemp = ZYHISDAL.ClassBuilder.GetInstance().Factory.GetDALInstance<ZYHISDAL.ICreateSerial>();
            // The card ID serial is drawn before the try block, so a failure here propagates to
            // the caller instead of becoming an error result.
            entityOutCard.OutCardId = iCreateSerialTemp.GetNewSerial("OUT_CARD_ID");

            ICardNoEncrypt cardNoEncrypt = new CardNoEncryptForMobile();
            try
            {
                try
                {
                    // Builds the context from the current database; the UserSysId, DeptId and
                    // HospitalId set next are stamped on the created records.
                    HISDataObj hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());

                    hisDataObj.UserSysId = inValue.userSysId;
                    //检查UserSysId是否准确
                    ISystemUserBL iSystemUserBL = new SystemUserBL(hisDataObj);
                    SystemUser thisUser = iSystemUserBL.GetSystemUserById(hisDataObj.UserSysId);
                    // An unknown userSysId stops creation before any entity is filled; a known one
                    // supplies the department and hospital, and WorkStationId is set to -1.
                    if (thisUser != null)
                    {
                        hisDataObj.DeptId = thisUser.DeptId;
                        hisDataObj.HospitalId = thisUser.HospitalId;
                        hisDataObj.WorkStationId = -1;
                    }
                    else
                    {
                        throw new Exception("UserSysId输入不正确");
                    }

                    OutPatBL outPatBL = new OutPatBL(tran, hisDataObj);
                    DictBL dictBL = new DictBL(tran, hisDataObj);


                    #region 用户卡号与类型处理
                    //卡号
                    string inCardNo = inValue.cardNo;
                    //卡类型
                    int inCardType = Convert.ToInt32(inValue.cardType);

                    //判断卡号是否为空
                    //如果是空的，则直接生成新卡
                    //如果不是空的，则根据卡类型生成卡号
                    if (string.IsNullOrWhiteSpace(inCardNo))
                    {
                        //直接生成新卡号
                        //判断门诊特殊号类型，打印卡片L000000000
                        if (inCardType == 3)//**加密卡片
                        {
                            // With no card number supplied, a new number is generated: type 3 uses
                            // the kind-3 special code as is, and any other type puts "L" in front
                            // of the kind-1 code.
                            cardNo = outPatBL.GetSpecialOutPatCode(3);
                        }
                        else
                        {
                            cardNo = "L" + outPatBL.GetSpecialOutPatCode(1);
                        }
                    }
                    else
                    {
                        //根据卡类型生成卡号
                        if (inCardType == 3)
                        {
                            // A supplied type-3 number is decrypted and kept in plain form for
                            // storage; the response encrypts it again.
                            cardNo = cardNoEncrypt.Decrypt(inCardNo);
                            if (cardNo == "")
                            {
                                throw new Exception("输入卡号错误，不符合加密规则");
                            }
                        }
                        else
                        {
                            //非加密卡片则不用处理
                            cardNo = inCardNo;
                        }
                    }
                    #endregion

                    #region 判断患者编号及判断是否已经创建过卡片
                    // outPatId "-1" means create a new patient; any other numeric value is treated
                    // as an existing patient ID that only gets a new card, and a non-numeric value
                    // fails the request.
                    entityOutPat.OutPatId = Convert.ToDecimal(inValue.outPatId);
                    //判断是否重复生成卡
                    if (entityOutPat.OutPatId == decimal.MinusOne)
                    {
                        //创建主表记录
                        entityOutPat.OutPatId = iCreateSerialTemp.GetNewSerial("OUT_PAT_ID");

                        //获取卡片编码
                        entityOutPat.OutCardId = entityOutCard.OutCardId;
                        // For a new patient, both the patient and the card entity carry account ID
                        // -1.
                        entityOutPat.PatAccountId = decimal.MinusOne;
                        // The patient code and the card number are the same string, the plain or
                        // generated card number.
                        entityOutPat.OutPatCode = cardNo;

                        entityOutCard.OutCardNo = entityOutPat.OutPatCode;
                        entityOutCard.PatAccountId = entityOutPat.PatAccountId;

                        entityOutPat.PatName = inValue.patName;
                        // GetCodeByString runs twice on the same name; element 1 goes to InputCode
                        // and element 0 to FullCode.
                        entityOutPat.InputCode = ZYHISBLLComm.DICT.PYUtil.GetCodeByString(entityOutPat.PatName)[1];
                        entityOutPat.FullCode = ZYHISBLLComm.DICT.PYUtil.GetCodeByString(entityOutPat.PatName)[0];
                        entityOutPat.TreatTimes = 0;

                        // "0" maps to the male entry, "1" to female, and "2" or any other value to
                        // the unknown entry; the stored Sex is the dictionary ID that ExchangeSex
                        // finds, or -1 if no row matches.
                        switch (inValue.sex)
                        {
                            case "0":
                                entityOutPat.Sex = ExchangeSex("男");
                                break;
                            case "1":
                                entityOutPat.Sex = ExchangeSex("女");
                                break;
                            case "2":
                                entityOutPat.Sex = ExchangeSex("未知");
                                break;
                            default:
                                entityOutPat.Sex = ExchangeSex("未知");
                                break;
                        }

                        // Parsed with the server's culture; a value like "2000-01-31" parses, and
                        // an unparseable or null value fails the request.
                        entityOutPat.Birthdate = DateTime.Parse(inValue.birthDate);

                        entityOutPat.PatIdcard = inValue.idCardNo;

                        if (!string.IsNullOrEmpty(inValue.address))
                        {
                            // The address text is turned into the ID that AddAddress returns; an
                            // empty address stores -1.
                            entityOutPat.AddressId = dictBL.AddAddress(inValue.address);
                        }
                        else
                        {
                            entityOutPat.AddressId = -1;
                        }
                        entityOutPat.Postcode = inValue.postCode;
                        //工作单位
                        if (!string.IsNullOrEmpty(inValue.company))
                        {
                            // The company name is turned into an ID the same way; an empty name
                            // stores -1.
                            entityOutPat.CompanyId = dictBL.AddCompany(inValue.company, 0);
                        }
                        else
                        {
                            entityOutPat.CompanyId = -1;
                        }
                        entityOutPat.Telphone = inValue.telphone;

                        //费用类别
                        entityOutPat.ChargeClassId = Convert.ToInt32(inValue.chargeClassId);

                        //职业
                        entityOutPat.ProfessionId = -1;

                        //***国家
                        if (inValue.country.Replace(" ", "") != "")
                        {
                            // Works on a copy of the cached country table; a null country already
                            // throws at the Replace call above and fails the whole request.
                            DataSet CountryDs = DictCache.GetDictCache(HisDictType.COUNTRY).DataSet.Copy();
                            if (CountryDs != null && CountryDs.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow newRow in CountryDs.Tables[0].Rows)
                                {
                                    // Names are compared with every space removed, so "中 国"
                                    // matches "中国"; there is no break, so the last matching row
                                    // wins, and with no match CountryId keeps its earlier value.
                                    if (newRow["COUNTRY_NAME"].ToString().Replace(" ", "") == inValue.country.Replace(" ", ""))
                                    {
                                        entityOutPat.CountryId = newRow["COUNTRY_ID"].ToString();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Blank or space-only input stores "-1".
                            entityOutPat.CountryId = "-1";
                        }
                        //***省
                        if (inValue.province.Replace(" ", "") != "")
                        {
                            // Province, city and town follow the same pattern as country, each
                            // against its own cached table and its own name and ID columns.
                            DataSet ProvinceDs = DictCache.GetDictCache(HisDictType.PROVINCE).DataSet.Copy();
                            if (ProvinceDs != null && ProvinceDs.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow newRow in ProvinceDs.Tables[0].Rows)
                                {
                                    if (newRow["PROVINCE_NAME"].ToString().Replace(" ", "") == inValue.province.Replace(" ", ""))
                                    {
                                        entityOutPat.ProvinceId = newRow["PROVINCE_ID"].ToString();
                                    }
                                }
                            }
                        }
                        else
                        {
                            entityOutPat.ProvinceId = "-1";
                        }
                        //***市
                        if (inValue.city.Replace(" ", "") != "")
                        {
                            // The city name is matched across the whole city table, not within the
                            // province chosen above, so a name found under two provinces takes the
                            // last row.
                            DataSet CityDs = DictCache.GetDictCache(HisDictType.CITY).DataSet.Copy();
                            if (CityDs != null && CityDs.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow newRow in CityDs.Tables[0].Rows)
                                {
                                    if (newRow["CITY_NAME"].ToString().Replace(" ", "") == inValue.city.Replace(" ", ""))
                                    {
                                        entityOutPat.CityId = newRow["CITY_ID"].ToString();
                                    }
                                }
                            }
                        }
                        else
                        {
                            entityOutPat.CityId = "-1";
                        }
                        //***县、区
                        if (inValue.town.Replace(" ", "") != "")
                        {
                            DataSet TownDs = DictCache.GetDictCache(HisDictType.TOWN).DataSet.Copy();
                            if (TownDs != null && TownDs.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow newRow in TownDs.Tables[0].Rows)
                                {
                                    if (newRow["TOWN_NAME"].ToString().Replace(" ", "") == inValue.town.Replace(" ", ""))
                                    {
                                        entityOutPat.TownId = newRow["TOWN_ID"].ToString();
                                    }
                                }
                            }
                        }
                        else
                        {
                            entityOutPat.TownId = "-1";
                        }

                        //***籍贯
                        if (!string.IsNullOrEmpty(inValue.nativePlace))
                        {
                            // NativePlaceId is assigned only when a native place is given;
                            // otherwise it keeps the entity's initial value, whereas address and
                            // company get -1.
                            entityOutPat.NativePlaceId = dictBL.AddNativePlace(inValue.nativePlace);
                        }

                        //***民族
                        string nationId = inValue.nationId;
                        // "12" becomes 12; a null value converts to 0, and a non-numeric one fails
                        // the request.
                        entityOutPat.NationId = Convert.ToInt32(nationId);

                        // Audit fields come from the context built from userSysId above.
                        entityOutPat.CreateTime = hisDataObj.DateTimeNow;
                        entityOutPat.CreateOperatorId = hisDataObj.UserSysId;
                        entityOutPat.CreateDeptId = hisDataObj.DeptId;
                        entityOutPat.CreateType = 3; //创建类型为接口
                        entityOutPat.ManageType = 1;

                        entityOutPat.PatTypeId = -1; //**诊断分类


                        entityOutPat.PatContacts = inValue.patContacts;//**联系人
                    }
                    else
                    {
                        //添加过卡的时候，以下赋值用于判断卡号及类型是否已经存在
                        entityOutCard.OutCardNo = cardNo;
                        // For an existing patient only the ID is set on the patient entity; the
                        // card takes the stored patient's account ID, and an unknown ID fails the
                        // request.
                        OutPAT tempOutPat = outPatBL.GetOutPat(entityOutPat.OutPatId, 0);
                        if (tempOutPat == null)
                        {
                            throw new Exception("获取患者信息异常");
                        }
                        //账户ID
                        entityOutCard.PatAccountId = tempOutPat.PatAccountId;
                    }
                    #endregion
                    //判断卡号是否已经使用
                    OutCards TempOutCards = outPatBL.GetOutCards(entityOutCard.OutCardNo, inCardType, 0);
                    // A card number already registered under the same card type is rejected for
                    // both new and existing patients, before anything is added.
                    if (TempOutCards != null)
                    {
                        throw new Exception("该卡已经创建患者信息");
                    }                    

                    //门诊卡片表
                    entityOutCard.OutPatId = entityOutPat.OutPatId;

                    // This is the new serial for a new patient or the passed ID for an existing
                    // one.
                    outPatId = entityOutPat.OutPatId.ToString();

                    entityOutCard.HospitalId = hisDataObj.HospitalId;
                    entityOutCard.CardStatus = 0;
                    entityOutCard.CardType = inCardType;
                    entityOutCard.CreateOperatorId = hisDataObj.UserSysId;
                    entityOutCard.CreateTime = hisDataObj.DateTimeNow;

                    //添加一条门诊患者信息
                    if (Convert.ToDecimal(inValue.outPatId) != Decimal.MinusOne)
                    {
                        // The last argument is true only when the request's outPatId was -1, that
                        // is when a new patient entity was filled above.
                        flage = outPatBL.AddNewOutPatient(entityOutPat, entityOutCard, new System.Data.DataTable(), false);
                    }
                    else
                    {
                        flage = outPatBL.AddNewOutPatient(entityOutPat, entityOutCard, new System.Data.DataTable(), true);   
                    }


                    //执行SQL语句
                    tran.ExecuteAll();

                    // The success fields are filled only after ExecuteAll returned without
                    // throwing.
                    result.isSuccess = "1";
                    result.outPatId = outPatId;
                    //**加密
                    if (inCardType == 3)
                    {
                        // Type-3 numbers go back encrypted, in the same form the caller sends;
                        // other types return the plain number, including generated "L" numbers.
                        result.outCardNo = cardNoEncrypt.Encrypt(cardNo);
                    }
                    else
                    {
                        result.outCardNo = cardNo;
                    }
                    result.outCardId = entityOutCard.OutCardId.ToString();
                    result.errMsg = "";

                }
                catch (Exception ee)
                {
                    // Every failure in the inner block, including an unknown userSysId or
                    // "该卡已经创建患者信息", reaches the caller with the "输入参数异常：" prefix.
                    throw new Exception("输入参数异常：" + ee.Message);
                }


            }
            catch (Exception ee)
            {
                //回滚
                tran.RollbackTran();
                //返回异常
                result.isSuccess = "0";
                // After the rollback, a failed result carries empty card fields and outPatId "-1".
                result.outCardId = "";
                result.outCardNo = "";
                result.outPatId = "-1";
                result.errMsg = ee.Message;
            }

            return result;
        }

        /// <summary>
        /// 住院申请单新增
        /// HMC_ZYSQDH_ADD
        /// </summary>
        /// <returns></returns>
        public ApplyInHosResult ApplicationhospitalizedAdd(ApplyInHosInfo inValue)
        {
            //**实例化HIS基础对象
            ITransfer tran = new Transfer();
            ZYHISModel.ApplicationAdmissionCardModel AdmissionCardModel = new ZYHISModel.ApplicationAdmissionCardModel();
            // The context comes from GetHisDataObj, not from a user ID in the request as in
            // CreatOutPatInfo.
            ZYHISModel.HISDataObj HIS = this.GetHisDataObj();
            ApplyInHosResult outValue = new ApplyInHosResult();
            try
            {
                try
                {
                    ZYHISBLLComm.DictBL dict = new ZYHISBLLComm.DictBL(tran, HIS);
                    // decimal.Parse throws on a null or non-numeric outPatId, diagnoSis_Id or
                    // prepay_Amount; the catch below rewraps the error with a "参数错误:" prefix.
                    AdmissionCardModel.OutPatId = decimal.Parse(inValue.outPatId);
                    AdmissionCardModel.PatientName = inValue.patientName;
                    AdmissionCardModel.Sex = inValue.sex;
                    AdmissionCardModel.Age = inValue.age;
                    AdmissionCardModel.MzDeptId = inValue.mz_DEPT_ID;
                    AdmissionCardModel.IcCardNo = inValue.ic_CARD_NO;
                    AdmissionCardModel.OutPhoneNo = inValue.out_PHONE_NO;
                    if (!string.IsNullOrEmpty(inValue.address))
                    {
                        // The address text is turned into an ID through the DictBL bound to this
                        // Transfer; an empty address stores -1.
                        AdmissionCardModel.AddressId = dict.AddAddress(inValue.address);
                    }
                    else
                    {
                        AdmissionCardModel.AddressId = -1;
                    }
                    AdmissionCardModel.OthersContacts = inValue.othersContacts;

                    // RelationShip_Id and InHosType are fixed at -1 and Apply_Status at 0,
                    // whatever the request holds.
                    AdmissionCardModel.RelationShip_Id = -1;   //调用方传了任意值
                    AdmissionCardModel.DiagnoSis_Id = decimal.Parse(inValue.diagnoSis_Id);  //调用方传了任意值
                    AdmissionCardModel.Condition = inValue.condition;
                    AdmissionCardModel.Zy_Dept_Id = inValue.zy_Dept_Id;  //调用方传了任意值
                    AdmissionCardModel.Prepay_Amount = decimal.Parse(inValue.prepay_Amount);  //调用方传了0
                    AdmissionCardModel.Apply_Doc_Id = inValue.apply_Doc_Id; //调用方传了任意值
                    AdmissionCardModel.Apply_Status = 0;  //调用方传0
                    AdmissionCardModel.AgeUnit = inValue.ageUnit;
                    AdmissionCardModel.InHosType = -1;
                    AdmissionCardModel.Profession = inValue.profession;
                    AdmissionCardModel.Station = inValue.station;
                    AdmissionCardModel.CashType = inValue.cashType;
                    AdmissionCardModel.Memo = inValue.memo;
                    //内部使用属性（值的含义分别为系统测试（1），预付约请（0），预付登记（2））
                    AdmissionCardModel.CustomId = 1;
                    //内部使用属性（值的含义分别为手机自助缴费端（1），门诊系统（2），屏端（3），扫描二维码（4），报告系统登记（5），微信开单（6））
                    AdmissionCardModel.AdmissionFrom = 2;
                }
                catch (Exception ee)
                {
                    throw new Exception("参数错误:" + ee.Message);
                }

                //**执行数据入库操作
                ZYHISDAL.IDAL DBditalBuilder = ZYHISDAL.ClassBuilder.GetInstance().GetClass<ZYHISDAL.In.IApplicationAdmissionCardDAL>(tran);
                DBditalBuilder.HisDataObj = HIS;
                ZYHISDAL.In.IApplicationAdmissionCardDAL DB = (ZYHISDAL.In.IApplicationAdmissionCardDAL)DBditalBuilder;
                string admissionCardId = admissionCardId = DB.InsertApplicationAdmissionCard(AdmissionCardModel);
                // Success is set before ExecuteAll; if the commit throws, the catch overwrites
                // these fields with failure values.
                outValue.isSuccess = "1";
                outValue.admissionCardId = admissionCardId;
                outValue.errMsg = "";
                //执行SQL语句
                tran.ExecuteAll();
            }
            catch (Exception ex)
            {
                //回滚
                tran.RollbackTran();
                //返回异常
                outValue.isSuccess = "0";
                outValue.admissionCardId = "-1";
                outValue.errMsg = ex.Message;
            }

            return outValue;
        }
    }
}

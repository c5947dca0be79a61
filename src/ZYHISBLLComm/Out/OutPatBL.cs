/*
 * Concrete outpatient patient logic: lookups by card, ID card and bank card, serial-based hospital
 * card numbers, patient and relation updates, and the find-or-create flow used at registration.
 * The long CheckPatInfoAndCreatePat decrypts the card number when asked, returns the card's owner
 * if the card exists, else looks the patient up by ID card, then builds a new card, plus a new
 * patient when none was found, and hands both to the base AddNewOutPatient. The short override
 * resolves an explicit patient ID or calls the long one with fixed defaults, then fills in age.
 */
using System;
using System.Data;
using ZYHISBLLComm.DICT;
using ZYHISDAL;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYUtilTools;
using System.Collections.Generic;
using System.Linq;

namespace ZYHISBLLComm.Out
{
    /// <summary>
    /// 门诊患者业务
    /// </summary>
    public class OutPatBL : AbstractOutPatBL
    {
        public OutPatBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public OutPatBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 正常卡的患者ID，没有时为 -1
        /// </summary>
        public decimal GetOutPatIdByCardNo(string cardNo, int cardType)
        {
            OutCards card = GetOutCards(cardNo, cardType, 0);
            // Only status-0 cards count; -1 is the not-found sentinel callers compare against.
            return card == null ? decimal.MinusOne : card.OutPatId;
        }

        /// <summary>
        /// 身份证号对应的最近建档的有效患者ID，没有时为 -1
        /// </summary>
        public decimal GetOutPatIdByIDCard(string idCardNo)
        {
            return GetDALInstance<IOutPatDAL>().SelectOutPatIdByIDCard(idCardNo);
        }

        /// <summary>
        /// 患者在该科室是否初诊：没有该科室的有效挂号
        /// </summary>
        public bool CheckIsFirstRegisterAndDisgnoseByDepId(decimal outPatId, string deptId)
        {
            // Zero valid registrations in that department means a first visit.
            return GetDALInstance<IRegisterDAL>().SelectRegisterCountByDept(outPatId, deptId) == 0;
        }

        /// <summary>
        /// 院内生成的卡号：按卡类型各自流水，10 位
        /// </summary>
        public string GetSpecialOutPatCode(int cardType)
        {
            // Each card type has its own serial, e.g. type 2 draws from SPECIAL_OUT_PAT_CODE_2;
            // the format zero-pads to ten digits, so 123 becomes 0000000123, while a longer number
            // is printed in full, not cut.
            return GetDALInstance<ICreateSerial>().GetNewSerial("SPECIAL_OUT_PAT_CODE_" + cardType).ToString("0000000000");
        }

        /// <summary>
        /// 院内生成的卡号，加密后的
        /// </summary>
        public string GetSpecialOutPatCodeJM(int cardType)
        {
            // Draws a fresh serial on every call before encrypting it.
            return new CardNoEncryptForMobile().Encrypt(GetSpecialOutPatCode(cardType));
        }

        public bool AddOutPatRelationInfo(OutPatRelation relation)
        {
            return GetDALInstance<IOutPatDAL>().InsertOutPatRelation(relation);
        }

        /// <summary>
        /// 身份证号的贫困人口登记
        /// </summary>
        public DataSet GetPoorPeopleInfo(string idCardNo)
        {
            return GetDALInstance<IOutPatDAL>().SelectPoorPeopleInfo(idCardNo);
        }

        /// <summary>
        /// 保存患者修改；patList、memo 为附加列表与说明，各调用方均传空
        /// </summary>
        public bool ModiOutPat(OutPAT outPat, DataTable patList, string memo)
        {
            return GetDALInstance<IOutPatDAL>().UpdateOutPat(outPat);
        }

        /// <summary>
        /// 是否急诊患者（只有急诊患者可在此修改信息）
        /// </summary>
        public bool EmergencyOutPatInfo(decimal outPatId)
        {
            OutPAT outPat = GetOutPat(outPatId, 0);
            // A missing or invalid patient counts as not emergency.
            return outPat != null && outPat.ManageType == (int)OutPAT.PATIENT_MANAGETYPE.急诊;
        }

        public bool UpdatePatInfoMedicaltypeid(decimal outPatId, string medicalTypeId)
        {
            return GetDALInstance<IOutPatDAL>().UpdateMedicalTypeId(outPatId, medicalTypeId);
        }

        /// <summary>
        /// 按卡查患者，没有时按身份证找患者补卡，仍没有且 createWhenNone 时建档；返回患者。
        /// 卡号为空时生成院内卡号（L 开头）；isEncrypted 时卡号先解密；checkName 时卡上患者须与姓名相符
        /// </summary>
        public OutPAT CheckPatInfoAndCreatePat(string cardNo, string idCardNo, string cardType, string patName, string telphone, string birthDate,
            string sexId, string nationId, string address, string company, string professionId, bool createWhenNone, int chargeClassId,
            bool checkIdCard, bool checkName, string patContacts, string postcode, int patTypeId, bool isEncrypted,
            string countryId, string provinceId, string cityId, string townId, string nativePlace)
        {
            // Convert.ToInt32 throws on a non-numeric card type and turns null into 0.
            int type = Convert.ToInt32(cardType);
            if (isEncrypted)
            {
                cardNo = new CardNoEncryptForMobile().Decrypt(cardNo);
                // Decryption returning an empty string is the sign that the number did not fit the
                // encryption rule.
                if (cardNo == "")
                {
                    throw new Exception("输入卡号错误，不符合加密规则");
                }
            }
            if (!string.IsNullOrEmpty(cardNo))
            {
                OutCards card = GetOutCards(cardNo, type, 0);
                // When the card exists its owner is returned at once: the ID card is not checked
                // and nothing is created.
                if (card != null)
                {
                    OutPAT cardPat = GetOutPat(card.OutPatId, 0);
                    // A card whose owner is not a valid patient is treated like a name mismatch;
                    // the name is compared only when checkName is set and patName is not empty.
                    if (cardPat == null || (checkName && patName != "" && cardPat.PatName != patName))
                    {
                        throw new Exception("卡号与患者信息不符");
                    }
                    return cardPat;
                }
            }
            else
            {
                // With no card number a hospital number is issued from the card-type-1 serial
                // whatever cardType says, e.g. serial 57 gives L0000000057; it is not looked up
                // among existing cards.
                cardNo = "L" + GetSpecialOutPatCode(1);
            }
            OutPAT outPat = null;
            // A patient found by ID card keeps their record and only gets the new card; with
            // checkIdCard false this search is skipped, so a new patient is built or, without
            // createWhenNone, an exception is thrown.
            if (checkIdCard && !string.IsNullOrEmpty(idCardNo))
            {
                decimal patId = GetOutPatIdByIDCard(idCardNo);
                outPat = patId == decimal.MinusOne ? null : GetOutPat(patId, 0);
            }
            // Nothing has been written yet at this point, though a hospital card number may
            // already have drawn a serial.
            if (outPat == null && !createWhenNone)
            {
                throw new Exception("无患者信息");
            }
            ICreateSerial serial = GetDALInstance<ICreateSerial>();
            OutCards outCards = new OutCards();
            // The card ID serial is drawn for existing patients too.
            outCards.OutCardId = serial.GetNewSerial("OUT_CARD_ID");
            outCards.OutCardNo = cardNo;
            outCards.CardType = type;
            outCards.CardStatus = 0;
            outCards.HospitalId = hisDataObj.HospitalId;
            outCards.CreateOperatorId = hisDataObj.UserSysId;
            outCards.CreateTime = hisDataObj.DateTimeNow;
            // This flag tells AddNewOutPatient whether to insert the patient row as well as the
            // card.
            bool isNewPat = outPat == null;
            if (isNewPat)
            {
                DictBL dictBll = new DictBL(transfer, hisDataObj);
                // An empty birthDate falls back to the date IDCardHelper derives from the ID card
                // number; if that is empty too, today's date is used, while a malformed string
                // makes Convert.ToDateTime throw.
                string birthday = birthDate != "" ? birthDate : IDCardHelper.GetBirthday(idCardNo);
                outPat = new OutPAT();
                outPat.OutPatId = serial.GetNewSerial("OUT_PAT_ID");
                outPat.OutCardId = outCards.OutCardId;
                // -1 makes AddNewOutPatient open an account and copy its ID to both patient and
                // card.
                outPat.PatAccountId = decimal.MinusOne;
                // The patient code is the card number, including a generated L-prefixed one.
                outPat.OutPatCode = cardNo;
                outPat.PatName = patName;
                string[] codes = PYUtil.GetCodeByString(patName);
                outPat.FullCode = codes[0];
                outPat.InputCode = codes[1];
                outPat.PatIdcard = idCardNo;
                outPat.Telphone = telphone;
                outPat.Birthdate = birthday != "" ? Convert.ToDateTime(birthday) : hisDataObj.DateTimeNow.Date;
                // Empty numeric inputs become -1, while the region IDs below are strings and
                // become "-1"; address, company and native place are passed to DictBL, whose
                // returned IDs are stored.
                outPat.Sex = sexId == "" ? -1 : Convert.ToInt32(sexId);
                outPat.NationId = nationId == "" ? -1 : Convert.ToInt32(nationId);
                outPat.AddressId = address == "" ? -1 : dictBll.AddAddress(address);
                outPat.CompanyId = company == "" ? -1 : dictBll.AddCompany(company, 0);
                outPat.ProfessionId = professionId == "" ? -1 : Convert.ToInt32(professionId);
                outPat.ChargeClassId = chargeClassId;
                outPat.PatContacts = patContacts;
                outPat.Postcode = postcode;
                outPat.PatTypeId = patTypeId;
                outPat.CountryId = countryId == "" ? "-1" : countryId;
                outPat.ProvinceId = provinceId == "" ? "-1" : provinceId;
                outPat.CityId = cityId == "" ? "-1" : cityId;
                outPat.TownId = townId == "" ? "-1" : townId;
                outPat.NativePlaceId = nativePlace == "" ? -1 : dictBll.AddNativePlace(nativePlace);
                outPat.CreateTime = hisDataObj.DateTimeNow;
                outPat.CreateOperatorId = hisDataObj.UserSysId;
                outPat.CreateDeptId = hisDataObj.DeptId;
                outPat.ManageType = (int)OutPAT.PATIENT_MANAGETYPE.收费;
            }
            // For a found patient the card takes their existing account; for a new one it carries
            // -1 until AddNewOutPatient replaces it.
            outCards.OutPatId = outPat.OutPatId;
            outCards.PatAccountId = outPat.PatAccountId;
            // A failed insert throws; serials drawn above are not returned.
            if (!AddNewOutPatient(outPat, outCards, new DataTable(), isNewPat))
            {
                throw new Exception("创建患者信息失败");
            }
            return outPat;
        }

        /// <summary>
        /// 患者ID（不为 "-1"）给出时取该有效患者，没有时报错；否则按卡、身份证找患者，都没有时建档（收费类别 1）。
        /// 患者没有记下年龄时带出按出生日期算的当前年龄
        /// </summary>
        public override OutPAT CheckPatInfoAndCreatePat(string cardNo, string idCardNo, string cardType, string patName, string telphone, string birthDate,
            string sexId, string nationId, string address, string company, string outPatId)
        {
            OutPAT outPat;
            // "-1" is the no-patient sentinel; any other value must parse as a decimal or
            // Convert.ToDecimal throws.
            if (outPatId != "-1")
            {
                outPat = GetOutPat(Convert.ToDecimal(outPatId), 0);
                if (outPat == null)
                {
                    throw new Exception("无患者信息");
                }
            }
            else
            {
                // Fixed defaults: no profession, create when missing, charge class 1, ID card and
                // name checks on, patient type -1, number not encrypted, and empty region and
                // native place values that become -1.
                outPat = CheckPatInfoAndCreatePat(cardNo, idCardNo, cardType, patName, telphone, birthDate, sexId, nationId, address, company, "",
                    true, 1, true, true, "", "", -1, false, "", "", "", "", "");
            }
            // The age is set only on the returned object, from the birth date and the session's
            // current time; nothing is saved here.
            if (string.IsNullOrEmpty(outPat.Age))
            {
                outPat.Age = ZYHISBLLComm.Age.AgeHelper.GetAge("", outPat.Birthdate, hisDataObj.DateTimeNow);
            }
            return outPat;
        }

        /// <summary>
        /// 身份证号为 idCardNo 的有效患者的正常卡
        /// </summary>
        public DataSet GetCardListByPatIdCardNo(string idCardNo)
        {
            return GetDALInstance<IOutCardsDAL>().SelectCardListByPatIdCardNo(idCardNo);
        }

        /// <summary>
        /// 卡号、卡类型对应的患者ID，没有时为 -1
        /// </summary>
        public decimal GetOPIDByCode(string outPatCode, int cardType)
        {
            // Same lookup as GetOutPatIdByCardNo, so only status-0 cards match.
            return GetOutPatIdByCardNo(outPatCode, cardType);
        }

        /// <summary>
        /// 身份证号已建档的患者的各张卡（OUT_PAT_ID、OUT_PAT_CODE、CARD_STATUS …，正常卡在前）
        /// </summary>
        public DataSet NewPatCheckIdNo(string idCardNo)
        {
            return GetDALInstance<IOutCardsDAL>().SelectCardStatusByIdCard(idCardNo);
        }

        /// <summary>
        /// 患者的账户，没有时为 null
        /// </summary>
        public ZYHISModel.COMM.PatAccount GetPatAccountInfo(decimal outPatId)
        {
            return GetDALInstance<ZYHISDAL.Charge.IPatAccountDAL>().SelectPatAccountByOutPatId(outPatId);
        }

        /// <summary>
        /// 绑定该银行卡的正常门诊卡，没有时为 null
        /// </summary>
        public OutCards SelectPatCodeByBankCard(string bankCardNo)
        {
            return GetDALInstance<IOutCardsDAL>().SelectOutCardsByBankCard(bankCardNo);
        }

        /// <summary>
        /// 建卡可收的费用项（AUTO_ID、CHARGE_ID、CHARGE_NAME、QUANTITY、AUTO_SELECTED）
        /// </summary>
        public DataSet GetCreateCardChargeList()
        {
            return GetDALInstance<IOutCardsDAL>().SelectCreateCardCharge();
        }

        /// <summary>
        /// 建卡可收的费用项
        /// </summary>
        public List<OutCreateCardCharge> selectOutCreateCardChargeList()
        {
            // Each row becomes one OutCreateCardCharge; a DBNull in a numeric column makes Convert
            // throw InvalidCastException.
            return GetCreateCardChargeList().Tables[0].Rows.Cast<DataRow>().Select(dr => new OutCreateCardCharge
            {
                AutoId = Convert.ToDecimal(dr["AUTO_ID"]),
                ChargeId = Convert.ToDecimal(dr["CHARGE_ID"]),
                ChargeName = dr["CHARGE_NAME"].ToString(),
                Quantity = Convert.ToDecimal(dr["QUANTITY"]),
                AutoSelected = Convert.ToDecimal(dr["AUTO_SELECTED"])
            }).ToList();
        }
    

        /// <summary>
        /// 门诊患者连同其费别的级别（LEVEL）
        /// </summary>
        public DataSet SelectOutPatId(decimal outPatId)
        {
            return GetDALInstance<IOutPatDAL>().SelectOutPatWithChargeClassLevel(outPatId);
        }
    }
}

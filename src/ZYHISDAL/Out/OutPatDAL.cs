/*
 * Stores and looks up outpatient patients in OUT_PAT, with names joined from code tables such as
 * sex, nation and charge class. Patients are found by patient id, by ID card number or through an
 * OUT_CARDS card number. SelectOutPatDs builds a paged search from whichever filters are set,
 * while the other methods each run one fixed statement. The class also writes relation rows,
 * medical-type changes with an XML snapshot in OUT_PAT_CHANGE_LOG, self-service call logs and
 * green-channel rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ZYHISModel;
using ZYHISModel.OUT;
using ZYUtilTools;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊患者（表 OUT_PAT、OUT_PAT_RELATION、OUT_PAT_CHANGE_LOG …）
    /// </summary>
    public class OutPatDAL : AbstractDAL, IOutPatDAL
    {
        public OutPatDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public OutPAT SelectOutPat(decimal outPatId, int flagInvalid)
        {
            // flagInvalid is matched exactly, so the caller chooses whether to read a valid
            // patient (0) or another state. First returns a single patient from the result.
            return First<OutPAT>(Query("SELECT O.*, X.SEX_NAME FROM OUT_PAT O LEFT JOIN SEX X ON X.SEX_ID = O.SEX WHERE O.OUT_PAT_ID = @p0 AND O.FLAG_INVALID = @p1", outPatId, flagInvalid));
        }

        public OutPAT SelectOutPatByOPID(decimal outPatId)
        {
            return First<OutPAT>(Query("SELECT O.*, X.SEX_NAME, N.NATION_NAME, C.CHARGE_CLASS_NAME FROM OUT_PAT O LEFT JOIN SEX X ON X.SEX_ID = O.SEX"
                + " LEFT JOIN NATION N ON N.NATION_ID = O.NATION_ID LEFT JOIN CHARGE_CLASS C ON C.CHARGE_CLASS_ID = O.CHARGE_CLASS_ID WHERE O.OUT_PAT_ID = @p0", outPatId));
        }

        public decimal SelectOutPatIdByIDCard(string idCardNo)
        {
            // When several valid patients share the ID card, ORDER BY OUT_PAT_ID DESC LIMIT 1
            // picks the newest id.
            object id = Scalar("SELECT OUT_PAT_ID FROM OUT_PAT WHERE PAT_IDCARD = @p0 AND FLAG_INVALID = 0 ORDER BY OUT_PAT_ID DESC LIMIT 1", idCardNo);
            // A null from Scalar, meaning no valid patient was found, becomes -1.
            return id == null ? decimal.MinusOne : Convert.ToDecimal(id);
        }

        public OutPAT SelectOutPatByOPCode(string outPatCode, int cardType)
        {
            // The card number and card type lead to the patient. Both the card (CARD_STATUS = 0)
            // and the patient (FLAG_INVALID = 0) must pass their status checks, otherwise nothing
            // is returned.
            return First<OutPAT>(Query("SELECT P.*, X.SEX_NAME, K.CHARGE_CLASS_NAME FROM OUT_CARDS C JOIN OUT_PAT P ON P.OUT_PAT_ID = C.OUT_PAT_ID LEFT JOIN SEX X ON X.SEX_ID = P.SEX"
                + " LEFT JOIN CHARGE_CLASS K ON K.CHARGE_CLASS_ID = P.CHARGE_CLASS_ID WHERE C.OUT_CARD_NO = @p0 AND C.CARD_TYPE = @p1 AND C.CARD_STATUS = 0 AND P.FLAG_INVALID = 0", outPatCode, cardType));
        }

        public bool InsertOutPat(OutPAT outPat)
        {
            return Insert("OUT_PAT", outPat) > 0;
        }

        public bool UpdateOutPat(OutPAT outPat)
        {
            // The row to update is found by the model's OUT_PAT_ID column.
            return Update("OUT_PAT", outPat, "OUT_PAT_ID");
        }

        public DataSet SelectOutPatDs(string outPatCode, string patName, string telphone, int chargeClassId, string idCardNo, string onlyNormalCard,
            string onlyValidPat, string hospitalId, int cardType, string inputCode, int pageIndex, int pageSize, bool exactMatch)
        {
            // args collects the parameter values in the order the filters are appended, and its
            // index gives each placeholder its number.
            List<object> args = new List<object>();
            // Each call to p stores a value and returns its placeholder. For example, outPatCode
            // "123" without exactMatch plus a telephone filter gives args ["%123%", tel] and the
            // placeholders @p0 and @p1.
            Func<object, string> p = v => { args.Add(v); return "@p" + (args.Count - 1); };
            // Every filter starts with " AND", which the fixed "WHERE 1 = 1" below turns into
            // valid SQL even when no filter is set.
            string where = "";
            if (!string.IsNullOrEmpty(outPatCode))
            {
                where += exactMatch ? " AND C.OUT_CARD_NO = " + p(outPatCode) : " AND C.OUT_CARD_NO LIKE " + p("%" + outPatCode + "%");
            }
            if (!string.IsNullOrEmpty(patName))
            {
                where += exactMatch ? " AND P.PAT_NAME = " + p(patName) : " AND P.PAT_NAME LIKE " + p("%" + patName + "%");
            }
            if (!string.IsNullOrEmpty(telphone))
            {
                where += " AND P.TELPHONE = " + p(telphone);
            }
            // The numeric filters apply only above zero, so 0 or -1 means any charge class.
            if (chargeClassId > 0)
            {
                where += " AND P.CHARGE_CLASS_ID = " + p(chargeClassId);
            }
            if (!string.IsNullOrEmpty(idCardNo))
            {
                where += " AND P.PAT_IDCARD = " + p(idCardNo);
            }
            // Only the exact string "1" turns these flags on. Null, "0" or any other text leaves
            // cards and patients of every status in the result.
            if (onlyNormalCard == "1")
            {
                where += " AND C.CARD_STATUS = 0";
            }
            if (onlyValidPat == "1")
            {
                where += " AND P.FLAG_INVALID = 0";
            }
            if (!string.IsNullOrEmpty(hospitalId))
            {
                where += " AND C.HOSPITAL_ID = " + p(hospitalId);
            }
            if (cardType > 0)
            {
                where += " AND C.CARD_TYPE = " + p(cardType);
            }
            // The input code is a prefix match, so "ZS" finds "ZSAN" but not "AZS".
            if (!string.IsNullOrEmpty(inputCode))
            {
                where += " AND P.INPUT_CODE LIKE " + p(inputCode + "%");
            }
            // C# builds the string from left to right, so p(pageSize) takes the next placeholder
            // number before the offset does. A pageIndex of 0 or below counts as page 1. Page 3
            // with pageSize 20 gives OFFSET 40. The card join yields one row per card, so a
            // patient with two cards appears twice.
            string sql = "SELECT P.OUT_PAT_ID, C.OUT_CARD_ID, C.OUT_CARD_NO, C.CARD_TYPE, P.PAT_NAME AS OUT_PAT_NAME, P.SEX, S.SEX_NAME, P.BIRTHDATE,"
                + " P.CHARGE_CLASS_ID, CC.CHARGE_CLASS_NAME, P.PROFESSION_ID, PF.PROFESSION_NAME, P.ADDRESS_ID, A.ADDRESS_NAME, P.COMPANY_ID, CO.COMPANY_NAME,"
                + " P.POSTCODE, P.TELPHONE, P.HOME_TEL, P.PAT_IDCARD, P.COUNTRY_ID, CN.COUNTRY_NAME, P.PROVINCE_ID, PV.PROVINCE_NAME, P.CITY_ID, CI.CITY_NAME,"
                + " P.TOWN_ID, T.TOWN_NAME, P.NATIVE_PLACE_ID, NP.NATIVE_PLACE_NAME, P.NATION_ID, N.NATION_NAME, C.PAT_ACCOUNT_ID, AC.BALANCE, AC.BALANCE_BACK,"
                + " C.CARD_STATUS, P.FLAG_INVALID, C.SIGN_BANK_CARD_CODE, P.PAT_TYPE_ID, AC.CREDIT_LINE_REAL, P.MARRY, P.DISCOUNT_TIME"
                + " FROM OUT_CARDS C JOIN OUT_PAT P ON P.OUT_PAT_ID = C.OUT_PAT_ID"
                + " LEFT JOIN SEX S ON S.SEX_ID = P.SEX LEFT JOIN CHARGE_CLASS CC ON CC.CHARGE_CLASS_ID = P.CHARGE_CLASS_ID"
                + " LEFT JOIN PROFESSION PF ON PF.PROFESSION_ID = P.PROFESSION_ID LEFT JOIN ADDRESS A ON A.ADDRESS_ID = P.ADDRESS_ID"
                + " LEFT JOIN COMPANY CO ON CO.COMPANY_ID = P.COMPANY_ID LEFT JOIN COUNTRY CN ON CN.COUNTRY_ID = P.COUNTRY_ID"
                + " LEFT JOIN PROVINCE PV ON PV.PROVINCE_ID = P.PROVINCE_ID LEFT JOIN CITY CI ON CI.CITY_ID = P.CITY_ID LEFT JOIN TOWN T ON T.TOWN_ID = P.TOWN_ID"
                + " LEFT JOIN NATIVE_PLACE NP ON NP.NATIVE_PLACE_ID = P.NATIVE_PLACE_ID LEFT JOIN NATION N ON N.NATION_ID = P.NATION_ID"
                + " LEFT JOIN PAT_ACCOUNT AC ON AC.PAT_ACCOUNT_ID = C.PAT_ACCOUNT_ID"
                + " WHERE 1 = 1" + where + " ORDER BY P.OUT_PAT_ID, C.OUT_CARD_ID"
                + " LIMIT " + p(pageSize) + " OFFSET " + p((Math.Max(pageIndex, 1) - 1) * pageSize);
            return Query(sql, args.ToArray());
        }

        public DataSet SelectPoorPeopleInfo(string idCardNo)
        {
            return Query("SELECT * FROM POOR_PEOPLE_INFO WHERE PAT_IDCARD = @p0", idCardNo);
        }

        public bool InsertOutPatRelation(OutPatRelation relation)
        {
            return Insert("OUT_PAT_RELATION", relation) > 0;
        }

        public int IsHaveMedicalTyid(string medicalTypeId)
        {
            // Returns how many MEDICAL_TYPE rows carry the id, so 0 means the id is unknown.
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM MEDICAL_TYPE WHERE MEDICAL_TYPE_ID = @p0", medicalTypeId));
        }

        public string GetpatofMedicalTypeId(decimal outPatId)
        {
            // Convert.ToString turns a missing patient or a null column into an empty string.
            return Convert.ToString(Scalar("SELECT MEDICAL_TYPE_ID FROM OUT_PAT WHERE OUT_PAT_ID = @p0", outPatId));
        }

        public bool UpdateMedicalTypeId(decimal outPatId, string medicalTypeId)
        {
            // Placeholders follow the argument order here, so @p0 is the medical type and @p1 the
            // patient id.
            return Execute("UPDATE OUT_PAT SET MEDICAL_TYPE_ID = @p0 WHERE OUT_PAT_ID = @p1", medicalTypeId, outPatId) > 0;
        }

        public bool InsertOutPatChangeLogForUpdateMedicaltypeid(OutPAT outPat, string userSysId, int changeType)
        {
            // PAT_INFO stores the whole patient model as XML from ToXML. The change time comes
            // from the database's local clock, not the client's.
            return Execute("INSERT INTO OUT_PAT_CHANGE_LOG (OUT_PAT_ID, CHANGE_TYPE, MEDICAL_TYPE_ID, PAT_INFO, OPERATOR_ID, CHANGE_TIME)"
                + " VALUES (@p0, @p1, @p2, @p3, @p4, datetime('now','localtime'))",
                outPat.OutPatId, changeType, outPat.MEDICAL_TYPE_ID, outPat.ToXML().OuterXml, userSysId) > 0;
        }

        public bool InsertSelfServicelog(string inValue, string outValue, string userSysId, string methodName, string memo)
        {
            return Execute("INSERT INTO SELF_SERVICE_LOG (IN_VALUE, OUT_VALUE, USER_SYS_ID, METHOD_NAME, MEMO, CREATE_TIME) VALUES (@p0, @p1, @p2, @p3, @p4, datetime('now','localtime'))",
                inValue, outValue, userSysId, methodName, memo) > 0;
        }

        public DataTable SelectOutPatByOutPatIdNew(decimal outPatId)
        {
            // Columns are renamed to the model's property names. Null numeric ids become -1, null
            // parent ages become 0, and the birthdate becomes a "yyyy-MM-dd HH:mm:ss" string. The
            // country, province, city and town ids stay nullable. Only the first table is
            // returned.
            return Query("SELECT O.PAT_NAME AS OutPatName, IFNULL(O.SEX, -1) AS Sex, S.SEX_NAME AS SexName, strftime('%Y-%m-%d %H:%M:%S', O.BIRTHDATE) AS Birthdate,"
                + " O.INPUT_CODE AS InputCode, O.FULL_CODE AS FullCode, IFNULL(O.CHARGE_CLASS_ID, -1) AS ChargeClassId, IFNULL(O.PROFESSION_ID, -1) AS ProfessionId,"
                + " O.MARRY AS Marry, O.PATIENT_SOURCE_CLASS AS PatientSourceClass, IFNULL(O.ADDRESS_ID, -1) AS AddressId, IFNULL(O.COMPANY_ID, -1) AS CompanyId,"
                + " O.POSTCODE AS Postcode, O.TELPHONE AS Telphone, O.HOME_TEL AS HomeTel, O.PAT_IDCARD AS PatIdcard, O.COUNTRY_ID AS CountryId,"
                + " O.PROVINCE_ID AS ProvinceId, O.CITY_ID AS CityId, O.TOWN_ID AS TownId, IFNULL(O.NATIVE_PLACE_ID, -1) AS NativePlaceId,"
                + " IFNULL(O.NATION_ID, -1) AS NationId, O.CERT_NO AS CertNo, IFNULL(O.CERT_ID, -1) AS CertId, IFNULL(O.SEC_PROFESSION_ID, -1) AS SecProfessionId,"
                + " O.NATIVE_TOWN_ID AS NativeTownId, O.DAD_NAME AS DadName, IFNULL(O.DAD_AGE, 0) AS DadAge, O.DAD_IDC AS DadIdc, O.DAD_TEL_PHONE AS DadTelPhone,"
                + " O.MOM_NAME AS MomName, IFNULL(O.MOM_AGE, 0) AS MomAge, O.MOM_IDC AS MomIdc, O.MOM_TEL_PHONE AS MomTelPhone, O.PAT_CONTACTS AS PatContacts,"
                + " O.PAT_CONTACTS_ADDRESS AS PatContactsAddressName, O.PAT_CONTACTS_TEL_PHONE AS PatContactsTelPhone,"
                + " O.PAT_CONTACTS_RELATION AS PatContactsRelationName, IFNULL(O.PAT_TYPE_ID, -1) AS PatTypeId"
                + " FROM OUT_PAT O LEFT JOIN SEX S ON S.SEX_ID = O.SEX WHERE O.OUT_PAT_ID = @p0 AND O.FLAG_INVALID = 0", outPatId).Tables[0];
        }

        public DataSet SelectOutPatInfoByCardId(string idCardNo)
        {
            //数值列为空时给 -1（调用方逐列转换）
            return Query("SELECT O.OUT_PAT_ID, ifnull(O.OUT_CARD_ID, -1) AS OUT_CARD_ID, O.OUT_PAT_CODE, O.PAT_NAME AS OUT_PAT_NAME, ifnull(O.SEX, -1) AS SEX, X.SEX_NAME,"
                + " O.BIRTHDATE, O.INPUT_CODE, O.FULL_CODE, ifnull(O.CHARGE_CLASS_ID, -1) AS CHARGE_CLASS_ID, CC.CHARGE_CLASS_NAME,"
                + " ifnull(CC.NETWORKING_PAT_CLASS_ID, -1) AS NETWORKING_PAT_CLASS_ID, ifnull(O.PROFESSION_ID, -1) AS PROFESSION_ID, PF.PROFESSION_NAME,"
                + " O.FLAG_INVALID, ifnull(O.ADDRESS_ID, -1) AS ADDRESS_ID, AD.ADDRESS_NAME, ifnull(O.COMPANY_ID, -1) AS COMPANY_ID, CO.COMPANY_NAME, O.POSTCODE,"
                + " O.TELPHONE, O.HOME_TEL, O.PAT_IDCARD, O.COUNTRY_ID, CN.COUNTRY_NAME, O.PROVINCE_ID, PR.PROVINCE_NAME, O.CITY_ID, CI.CITY_NAME, O.TOWN_ID,"
                + " TW.TOWN_NAME, ifnull(O.NATIVE_PLACE_ID, -1) AS NATIVE_PLACE_ID, NP.NATIVE_PLACE_NAME, ifnull(O.NATION_ID, -1) AS NATION_ID, NA.NATION_NAME,"
                + " ifnull(O.PAT_ACCOUNT_ID, -1) AS PAT_ACCOUNT_ID, ifnull(O.MANAGE_TYPE, -1) AS MANAGE_TYPE, O.CREATE_TIME, ifnull(O.PAT_TYPE_ID, -1) AS PAT_TYPE_ID,"
                + " O.PAT_CONTACTS"
                + " FROM OUT_PAT O LEFT JOIN SEX X ON X.SEX_ID = O.SEX LEFT JOIN CHARGE_CLASS CC ON CC.CHARGE_CLASS_ID = O.CHARGE_CLASS_ID"
                + " LEFT JOIN PROFESSION PF ON PF.PROFESSION_ID = O.PROFESSION_ID LEFT JOIN ADDRESS AD ON AD.ADDRESS_ID = O.ADDRESS_ID"
                + " LEFT JOIN COMPANY CO ON CO.COMPANY_ID = O.COMPANY_ID LEFT JOIN COUNTRY CN ON CN.COUNTRY_ID = O.COUNTRY_ID"
                + " LEFT JOIN PROVINCE PR ON PR.PROVINCE_ID = O.PROVINCE_ID LEFT JOIN CITY CI ON CI.CITY_ID = O.CITY_ID LEFT JOIN TOWN TW ON TW.TOWN_ID = O.TOWN_ID"
                + " LEFT JOIN NATIVE_PLACE NP ON NP.NATIVE_PLACE_ID = O.NATIVE_PLACE_ID LEFT JOIN NATION NA ON NA.NATION_ID = O.NATION_ID"
                + " WHERE O.PAT_IDCARD = @p0 AND O.FLAG_INVALID = 0 ORDER BY O.CREATE_TIME DESC, O.OUT_PAT_ID DESC", idCardNo);
        }

        public bool InsertEmergencyCentral(ZYHISModel.OUT.GreenChannelCenter greenChannelCenter)
        {
            return Insert("GREEN_CHANNEL_CENTER", greenChannelCenter) > 0;
        }

        public bool UpdateEmergencyCentral(ZYHISModel.OUT.GreenChannelCenter greenChannelCenter)
        {
            GreenChannelCenter g = greenChannelCenter;
            // @p0 is the OUTPATID key that selects the row, and @p1 to @p10 are the fields to set,
            // so the argument list must keep exactly this order.
            return Execute("UPDATE GREEN_CHANNEL_CENTER SET REGISTER_ID = @p1, GREEN_CHANNEL_STATUS = @p2, CENTRAL_STATUS = @p3, VALIDITY_TIME = @p4,"
                + " OPERATOR_ID = @p5, OPERATOR_DEPT_ID = @p6, MODIFY_TIME = @p7, STANDBY = @p8, EXTENSION = @p9, FLAGSETTLE = @p10 WHERE OUTPATID = @p0",
                g.Outpatid, g.RegisterId, g.GreenChannelStatus, g.CentralStatus, g.ValidityTime, g.OperatorId, g.OperatorDeptId, g.ModifyTime, g.Standby,
                g.Extension, g.Flagsettle) > 0;
        }
    

        public DataSet SelectOutPatWithChargeClassLevel(decimal outPatId)
        {
            // LEVEL falls back to 0 when the patient has no charge class or the class row is
            // missing.
            return Query("SELECT O.*, IFNULL(C.LEVEL, 0) AS LEVEL FROM OUT_PAT O LEFT JOIN CHARGE_CLASS C ON C.CHARGE_CLASS_ID = O.CHARGE_CLASS_ID"
                + " WHERE O.OUT_PAT_ID = @p0", outPatId);
        }
    }
}

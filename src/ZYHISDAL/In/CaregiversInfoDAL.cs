/*
 * Data access for hospital caregivers and their entry log. Four model properties differ in name
 * from their columns. Reads alias TELEPHONE, ID_IMAGE, RELATIONSHIP and FACE_IMAGE to the model's
 * names, and inserts pass them as explicit column/value pairs. Updates and invalidation touch only
 * valid rows. Log rows copy a caregiver's details with a time the caller gives.
 */
using System;
using System.Data;
using ZYHISModel.IN;
using ZYUtilTools;

namespace ZYHISDAL.In
{
    /// <summary>
    /// 陪护人（表 CAREGIVERS_INFO）与出入日志（表 CAREGIVERS_LOG）
    /// </summary>
    public class CaregiversInfoDAL : AbstractDAL, ICaregiversInfoDAL
    {
        public CaregiversInfoDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public CaregiversInfo SelectCaregiversInfoById(decimal caregiversId)
        {
            // SELECT * already returns the stored columns; the aliases add copies under the names
            // TELE_PHONE, ID_IMAGES, RELATION_SHIP and FACE_IMAGES.
            return First<CaregiversInfo>(Query("SELECT *, TELEPHONE AS TELE_PHONE, ID_IMAGE AS ID_IMAGES, RELATIONSHIP AS RELATION_SHIP,"
                + " FACE_IMAGE AS FACE_IMAGES FROM CAREGIVERS_INFO WHERE CAREGIVERS_ID = @p0", caregiversId));
        }

        public DataSet SelectCaregiversInfo(decimal patInHosId, string idCard, decimal caregiversId, decimal outPatId, int flagInvalid)
        {
            // Each filter is off at its neutral value: IDs at 0 or less, idCard null or empty, and
            // flagInvalid below 0. For example, flagInvalid 0 lists valid caregivers only, while
            // -1 lists all. The creator's name comes from USERS via USERS_SYS.
            return Query("SELECT C.*, S.SEX_NAME, A.ADDRESS_NAME, P.OUT_PAT_CODE, K.OUT_CARD_NO AS PAT_CARD_NO,"
                + " (SELECT X.UESR_NAME FROM USERS_SYS Y JOIN USERS X ON X.USER_ID = Y.USER_ID WHERE Y.USER_SYS_ID = C.CREATE_OPERATOR_ID) AS CREATE_UESR_NAME"
                + " FROM CAREGIVERS_INFO C LEFT JOIN SEX S ON S.SEX_ID = C.SEX_ID LEFT JOIN ADDRESS A ON A.ADDRESS_ID = C.ADDRESS_ID"
                + " LEFT JOIN OUT_PAT P ON P.OUT_PAT_ID = C.CAREGIVERS_OUT_PAT_ID LEFT JOIN OUT_CARDS K ON K.OUT_CARD_ID = P.OUT_CARD_ID"
                + " WHERE (@p0 <= 0 OR C.PAT_IN_HOS_ID = @p0) AND (@p1 = '' OR C.ID_CARD = @p1) AND (@p2 <= 0 OR C.CAREGIVERS_ID = @p2)"
                + " AND (@p3 <= 0 OR C.CAREGIVERS_OUT_PAT_ID = @p3) AND (@p4 < 0 OR C.FLAG_INVALID = @p4) ORDER BY C.CAREGIVERS_ID",
                patInHosId, idCard ?? "", caregiversId, outPatId, flagInvalid);
        }

        public DataSet SelectPatInHosByCaregiverIdCard(string idCard, decimal patInHosId)
        {
            // Only valid caregivers and patients with PAT_IN_STATUS 1 count. DISTINCT collapses
            // several caregiver rows for the same stay, and a patInHosId of 0 or less searches all
            // stays.
            return Query("SELECT DISTINCT P.PAT_IN_HOS_ID, P.PAT_IN_HOS_CODE FROM PAT_IN_HOSPITAL P JOIN CAREGIVERS_INFO C ON C.PAT_IN_HOS_ID = P.PAT_IN_HOS_ID"
                + " WHERE C.ID_CARD = @p0 AND C.FLAG_INVALID = 0 AND P.PAT_IN_STATUS = 1 AND (@p1 <= 0 OR P.PAT_IN_HOS_ID = @p1)", idCard, patInHosId);
        }

        public DataSet SelectPatInfo(decimal patInHosId, string patInHosCode)
        {
            // A non-empty patInHosCode wins and patInHosId is ignored; with a null or empty code,
            // the stay is matched by ID. Only patients with PAT_IN_STATUS 1 are returned.
            return Query("SELECT P.PAT_IN_HOS_ID, P.PAT_IN_HOS_CODE, I.IN_PAT_NAME, S.SEX_NAME, W.WARD_NAME FROM PAT_IN_HOSPITAL P"
                + " LEFT JOIN IN_PATS I ON I.IN_PAT_ID = P.IN_PAT_ID LEFT JOIN SEX S ON S.SEX_ID = I.SEX LEFT JOIN WARD W ON W.WARD_ID = P.PAT_WARD_ID"
                + " WHERE P.PAT_IN_STATUS = 1 AND (CASE WHEN @p1 = '' THEN P.PAT_IN_HOS_ID = @p0 ELSE P.PAT_IN_HOS_CODE = @p1 END)", patInHosId, patInHosCode ?? "");
        }

        public bool InsertCaregiversInfo(CaregiversInfo model)
        {
            // The new ID is written back onto the model, and the result is true only for a
            // positive ID.
            model.CaregiversId = Insert("CAREGIVERS_INFO", model, "TELEPHONE", model.TelePhone, "ID_IMAGE", model.IdImages,
                "RELATIONSHIP", model.relationShip, "FACE_IMAGE", model.faceImages);
            return model.CaregiversId > 0;
        }

        public bool UpdateCaregiversInfo(CaregiversInfo model)
        {
            // Every listed column is overwritten, nulls included; an invalidated or unknown
            // caregiver gives false.
            return Execute("UPDATE CAREGIVERS_INFO SET CAREGIVERS_NAME = @p1, ID_CARD = @p2, TELEPHONE = @p3, ADDRESS_ID = @p4, SEX_ID = @p5, EPIDEMIOLOGY = @p6,"
                + " CAREGIVER_TYPE_CODE = @p7, CAREGIVER_TYPE_NAME = @p8, ID_CARD_EMPTY_REASON = @p9, CAREGIVERS_OUT_PAT_ID = @p10, ID_IMAGE = @p11,"
                + " RELATIONSHIP = @p12, FACE_IMAGE = @p13, TERM_OF_VALIDITY = @p14, INFO_SOURCE = @p15 WHERE CAREGIVERS_ID = @p0 AND FLAG_INVALID = 0",
                model.CaregiversId, model.CaregiversName, model.IdCard, model.TelePhone, model.AddressId, model.SexId, model.Epidemiology,
                model.CaregiverTypeCode, model.CaregiverTypeName, model.IdCardEmptyReason, model.CaregiversOutPatId, model.IdImages,
                model.relationShip, model.faceImages, model.termOfValidity, model.infoSource) > 0;
        }

        public bool InvalidCaregiversInfo(decimal caregiversId, string operatorId, DateTime time)
        {
            // The FLAG_INVALID = 0 guard makes a second call return false and keeps the first
            // operator and time.
            return Execute("UPDATE CAREGIVERS_INFO SET FLAG_INVALID = 1, INVALID_OPERATOR_ID = @p1, INVALID_TIME = @p2 WHERE CAREGIVERS_ID = @p0 AND FLAG_INVALID = 0",
                caregiversId, operatorId, time) > 0;
        }

        public bool UpdateTermOfValidity(decimal caregiversId, string termOfValidity)
        {
            // This also changes valid caregivers only.
            return Execute("UPDATE CAREGIVERS_INFO SET TERM_OF_VALIDITY = @p1 WHERE CAREGIVERS_ID = @p0 AND FLAG_INVALID = 0", caregiversId, termOfValidity) > 0;
        }

        public bool InsertCaregiversLog(CaregiversInfo model, DateTime time)
        {
            // Copies the model's current values, not the stored row, with the caller's time;
            // CaregiversId must already be set.
            return Execute("INSERT INTO CAREGIVERS_LOG (CAREGIVERS_ID, PAT_IN_HOS_ID, CAREGIVERS_NAME, ID_CARD, SEX_ID, ADDRESS_ID, TELEPHONE, INSERT_TIME)"
                + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", model.CaregiversId, model.PatInHosId, model.CaregiversName, model.IdCard,
                model.SexId, model.AddressId, model.TelePhone, time) > 0;
        }

        public DataSet SelectCaregiversLog(decimal caregiversId)
        {
            // Entries come newest first; AUTO_ID breaks ties between entries with the same time.
            return Query("SELECT L.*, S.SEX_NAME, A.ADDRESS_NAME FROM CAREGIVERS_LOG L LEFT JOIN SEX S ON S.SEX_ID = L.SEX_ID"
                + " LEFT JOIN ADDRESS A ON A.ADDRESS_ID = L.ADDRESS_ID WHERE L.CAREGIVERS_ID = @p0 ORDER BY L.INSERT_TIME DESC, L.AUTO_ID DESC", caregiversId);
        }
    }
}

/*
 * Stores and updates nucleic acid test records, with outpatient tests in NUCLEIC_ACID_DETECTION
 * and inpatient or caregiver tests in NUCLEIC_ACID_DETECTION_ZY. Queries return the latest results
 * first, and empty text filters are switched off. Updates match an existing row by patient and
 * barcode, and for inpatients also by caregiver. They return false when no row changed.
 */
using System.Data;
using ZYHISModel.IN;
using ZYUtilTools;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 核酸检测（表 NUCLEIC_ACID_DETECTION 门诊、NUCLEIC_ACID_DETECTION_ZY 住院）
    /// </summary>
    public class NucleicAcidDetectionDAL : AbstractDAL, INucleicAcidDetectionDAL
    {
        public NucleicAcidDetectionDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DataSet SelectNucleicAcidDetection(decimal outPatId, string beginTime, string barCode)
        {
            // Null beginTime or barCode becomes "", which turns that filter off.
            return Query("SELECT * FROM NUCLEIC_ACID_DETECTION WHERE OUT_PAT_ID = @p0 AND (@p1 = '' OR RESULT_TIME >= @p1) AND (@p2 = '' OR BAR_CODE = @p2)"
                + " ORDER BY RESULT_TIME DESC", outPatId, beginTime ?? "", barCode ?? "");
        }

        public bool InsertNucleicAcidDetectionZY(NucleicAcidDetectionZY model)
        {
            return Insert("NUCLEIC_ACID_DETECTION_ZY", model) > 0;
        }

        public DataSet SelectNucleicAcidDetectionZY(string patInHosIds, decimal caregiversId, string barCode)
        {
            // Admission IDs are inserted as text through IdList. caregiversId <= 0 drops the
            // caregiver filter. AUTO_ID breaks ties between rows with equal result times.
            return Query("SELECT * FROM NUCLEIC_ACID_DETECTION_ZY WHERE PAT_IN_HOS_ID IN (" + IdList(patInHosIds) + ") AND (@p0 <= 0 OR CAREGIVERS_ID = @p0)"
                + " AND (@p1 = '' OR BAR_CODE = @p1) ORDER BY RESULT_TIME DESC, AUTO_ID DESC", caregiversId, barCode ?? "");
        }
    

        public bool InsertNucleicAcidDetection(NucleicAcidDetectionMZ model)
        {
            return Insert("NUCLEIC_ACID_DETECTION", model) > 0;
        }

        public bool UpdateNucleicAcidDetection(NucleicAcidDetectionMZ model)
        {
            // @p0 and @p1 are the row key (patient and barcode), and @p2 to @p5 are the new
            // values. Nothing is inserted when the key does not match.
            return Execute("UPDATE NUCLEIC_ACID_DETECTION SET DETECTION_RESULT = @p2, DETECTION_STATUS = @p3, RESULT_TIME = @p4, OPERATOR_ID = @p5"
                + " WHERE OUT_PAT_ID = @p0 AND BAR_CODE = @p1", model.OutPatId, model.BarCode, model.DetectionResult, model.DetectionStatus, model.ResultTime,
                model.OperatorId) > 0;
        }

        public bool UpdateNucleicAcidDetectionZY(NucleicAcidDetectionZY model)
        {
            // CAREGIVERS_ID is part of the key, so a patient's own row and a caregiver's row with
            // the same barcode are updated separately.
            return Execute("UPDATE NUCLEIC_ACID_DETECTION_ZY SET DETECTION_RESULT = @p3, DETECTION_STATUS = @p4, RESULT_TIME = @p5, OPERATOR_ID = @p6"
                + " WHERE PAT_IN_HOS_ID = @p0 AND CAREGIVERS_ID = @p1 AND BAR_CODE = @p2", model.PatInHosId, model.CaregiversId, model.BarCode,
                model.DetectionResult, model.DetectionStatus, model.ResultTime, model.OperatorId) > 0;
        }
    }
}

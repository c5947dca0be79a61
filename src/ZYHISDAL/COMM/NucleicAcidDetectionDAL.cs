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

        public DataSet SelectNucleicAcidDetection(decimal outPatId, string beginTime, string endTime)
        {
            return Query("SELECT * FROM NUCLEIC_ACID_DETECTION WHERE OUT_PAT_ID = @p0 AND (@p1 = '' OR RESULT_TIME >= @p1) AND (@p2 = '' OR RESULT_TIME <= @p2)"
                + " ORDER BY RESULT_TIME DESC", outPatId, beginTime ?? "", endTime ?? "");
        }

        public bool InsertNucleicAcidDetectionZY(NucleicAcidDetectionZY model)
        {
            return Insert("NUCLEIC_ACID_DETECTION_ZY", model) > 0;
        }

        public DataSet SelectNucleicAcidDetectionZY(string patInHosIds, decimal caregiversId, string barCode)
        {
            return Query("SELECT * FROM NUCLEIC_ACID_DETECTION_ZY WHERE PAT_IN_HOS_ID IN (" + IdList(patInHosIds) + ") AND (@p0 <= 0 OR CAREGIVERS_ID = @p0)"
                + " AND (@p1 = '' OR BAR_CODE = @p1) ORDER BY RESULT_TIME DESC, AUTO_ID DESC", caregiversId, barCode ?? "");
        }
    }
}

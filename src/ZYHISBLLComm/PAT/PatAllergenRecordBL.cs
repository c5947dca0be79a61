/*
 * Lists every allergy record of a patient by inpatient and outpatient ID, passed straight to the
 * allergy data-access object.
 */
using System.Data;
using ZYHISDAL.PAT;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm.PAT
{
    /// <summary>
    /// 患者过敏记录业务
    /// </summary>
    public class PatAllergenRecordBL : AbstractBLL
    {
        public PatAllergenRecordBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 住院患者或门诊患者（为 -1 的一方不作条件）的全部过敏记录
        /// </summary>
        public DataSet SelectAllPatAllergenRecordByPatId(decimal inPatId, decimal outPatId)
        {
            // The inpatient ID goes first here, the reverse of the order FacePatAllergenRecord
            // uses for its last-record query.
            return GetDALInstance<IPatAllergenRecordDAL>().SelectAllPatAllergenRecordByPatId(inPatId, outPatId);
        }
    }
}

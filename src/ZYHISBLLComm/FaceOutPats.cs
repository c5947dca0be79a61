/*
 * Inserts a remote consultation or referral record through ITreatmentRecordDAL and returns its
 * result.
 */
using ZYHISDAL.Out;
using ZYHISModel;
using ZYHISModel.OUT;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 门诊患者公共业务
    /// </summary>
    public class FaceOutPats : AbstractBLL
    {
        public FaceOutPats(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 写入远程会诊/转诊接诊记录
        /// </summary>
        public bool CallAddTreatmentRecord(TreatmentRecord treatmentRecord)
        {
            return GetDALInstance<ITreatmentRecordDAL>().InsertTreatmentRecord(treatmentRecord);
        }
    }
}

/*
 * Register-side queries and writes for the outpatient doctor station, each handled by a single DAL
 * call. The second constructor hands a caller's ITransfer to the base.
 */
using ZYHISBLLComm;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYHISModel.OUT;
using ZYUtilTools;

namespace ZYHISBLLMZYSZ.Register
{
    /// <summary>
    /// 门诊医生站：患者挂号业务
    /// </summary>
    public class PatRegisterBL : AbstractBLL
    {
        public PatRegisterBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public PatRegisterBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 按挂号ID取挂号记录，没有时为 null
        /// </summary>
        public RegisterInfo GetRegister(decimal registerId)
        {
            return GetDALInstance<IRegisterDAL>().SelectRegisterById(registerId);
        }

        /// <summary>
        /// 患者当天（库时间）有效的挂号
        /// </summary>
        public System.Data.DataSet GetValidRegisterList(decimal outPatId)
        {
            // The cut-off date comes from the database clock, not the client machine, so "today"
            // is measured against the same clock as the stored times.
            return GetDALInstance<IRegisterDAL>().SelectValidRegisterList(outPatId, DataBaseInfo.GetDataBaseNow());
        }

        /// <summary>
        /// 写入门诊转科记录
        /// </summary>
        public bool AddReferralRecord(ReferralRecord referralRecord)
        {
            return GetDALInstance<IReferralRecordDAL>().InsertReferralRecord(referralRecord);
        }
    }
}

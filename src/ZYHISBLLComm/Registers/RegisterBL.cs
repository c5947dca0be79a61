/*
 * Records on a register whether the outpatient medical record has been written. It offers one
 * overload for callers holding a string status and one for callers holding a string register ID
 * and the doctor.
 */
using System;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm.Registers
{
    /// <summary>
    /// 挂号记录业务
    /// </summary>
    public class RegisterBL : AbstractBLL
    {
        public RegisterBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 更新患者挂号记录的门诊电子病历书写状态（"1" 已写）；没有该患者的这条挂号时为 false
        /// </summary>
        public bool ModifyRegisterForIsWriteEmrById(decimal registerId, decimal outPatId, string isWritedEmr)
        {
            // Convert.ToInt32 throws FormatException for non-numeric text. No doctor is passed, so
            // this overload records only the status.
            return GetDALInstance<IRegisterDAL>().UpdateRegisterIsWriteEmr(registerId, outPatId, Convert.ToInt32(isWritedEmr), null);
        }

        /// <summary>
        /// 更新就诊医生所写挂号记录的病历书写状态，并记下写病历的医生
        /// </summary>
        public bool ModifyRegisterForIsWriteEmrById(string registerId, decimal outPatId, string userSysId, int isWritedEmr)
        {
            // Convert.ToDecimal throws FormatException when registerId is not numeric.
            return GetDALInstance<IRegisterDAL>().UpdateRegisterIsWriteEmr(Convert.ToDecimal(registerId), outPatId, isWritedEmr, userSysId);
        }
    }
}

/*
 * Books an in-clinic appointment in one transaction. It loads the outpatient, inserts the register
 * row, then inserts a doctor-side reception row built from that register and the patient's charge
 * class. The outcome of ExecuteAll decides "1" or "0", and only when both inserts have succeeded.
 */
using System;
using ZYHISBLLComm;
using ZYHISBLLComm.Out;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYHISModel.OUT;
using ZYUtilTools;

namespace ZYHISBLLMZYSZ.Register
{
    /// <summary>
    /// 门诊医生站挂号门面
    /// </summary>
    public class FaceRegister : AbstractBLL
    {
        public FaceRegister(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 诊间预约挂号：写入挂号记录（回填 RegisterId）及挂号医生的接诊记录；成功为 "1"，否则为 "0"
        /// </summary>
        public string CreateRegisterAppointmentClinic(RegisterInfo register)
        {
            ITransfer tf = new Transfer();
            OutPAT pat = GetDALInstance<IOutPatDAL>(tf).SelectOutPatByOPID(register.OutPatId);
            // The patient must exist before anything is written. A missing patient or a failed
            // register insert rolls back and returns "0".
            if (pat == null || !GetDALInstance<IRegisterDAL>(tf).InsertRegister(register))
            {
                tf.RollbackTran();
                return "0";
            }
            // Built only after InsertRegister because it copies register.RegisterId, which that
            // insert fills in.
            DocRegister docRegister = new DocRegister();
            docRegister.OutPatId = register.OutPatId;
            docRegister.RegisterId = register.RegisterId;
            docRegister.RegisterClassId = register.RegisterClassId;
            docRegister.RegisterTime = register.RegisterTime;
            docRegister.DocId = register.DocId;
            docRegister.DeptId = register.DeptId;
            docRegister.HospitalId = register.HospitalId;
            docRegister.ChargeClassId = pat.ChargeClassId;
            docRegister.OutEmrClassId = register.OutEmrClassId;
            docRegister.DocRegType = 1;
            docRegister.CreateTime = hisDataObj.DateTimeNow;
            if (GetDALInstance<IDocRegisterDAL>(tf).InsertDocRegister(docRegister) <= 0)
            {
                tf.RollbackTran();
                return "0";
            }
            return tf.ExecuteAll() ? "1" : "0";
        }
    }
}

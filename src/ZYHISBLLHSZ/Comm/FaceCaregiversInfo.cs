/*
 * Registers, updates, voids and logs caregivers of inpatients, and queries them by inpatient, ID
 * card or outpatient. Each method forwards to the caregiver DAL through Dal. The voiding and
 * logging methods add the current user or time from hisDataObj. The query methods reach the same
 * SelectCaregiversInfo call with different argument patterns.
 */
using System.Data;
using ZYHISBLLComm;
using ZYHISDAL.In;
using ZYHISModel;
using ZYHISModel.IN;

namespace ZYHISBLLHSZ.Comm
{
    /// <summary>
    /// 护士站：住院患者的陪护人登记、作废与出入日志
    /// </summary>
    public class FaceCaregiversInfo : AbstractBLL
    {
        public FaceCaregiversInfo(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 有效陪护人；patInHosId、caregiversId 不大于 0、idCard 为空时不限
        /// </summary>
        public DataSet GetCaregiversInfo(decimal patInHosId, string idCard, decimal caregiversId)
        {
            // outPatId -1 leaves the outpatient unfiltered, and flag 0 keeps valid records only.
            return Dal.SelectCaregiversInfo(patInHosId, idCard, caregiversId, -1, 0);
        }

        /// <summary>
        /// 患者的陪护人：flagInvalid 为 0 只取有效的，-1 连同已作废的
        /// </summary>
        public DataSet GetAllCaregiversInfo(decimal patInHosId, int flagInvalid)
        {
            // With caregiver and outpatient at -1, only the inpatient and the flag filter the
            // result.
            return Dal.SelectCaregiversInfo(patInHosId, "", -1, -1, flagInvalid);
        }

        /// <summary>
        /// 某门诊患者作为患者陪护人的登记：flagInvalid 为 0 只取有效的，-1 连同已作废的
        /// </summary>
        public DataSet GetCaregiversInfoByOut(decimal patInHosId, decimal outPatId, int flagInvalid)
        {
            // The outpatient filter is the caregiver's own outpatient id, as opposed to the
            // inpatient's.
            return Dal.SelectCaregiversInfo(patInHosId, "", -1, outPatId, flagInvalid);
        }

        /// <summary>
        /// 在院患者中有这位有效陪护人（身份证号）的
        /// </summary>
        public DataSet GetPatInHosByIdCard(string idCard, decimal patInHosId)
        {
            return Dal.SelectPatInHosByCaregiverIdCard(idCard, patInHosId);
        }

        /// <summary>
        /// 在院患者的姓名、住院号、性别、病区
        /// </summary>
        public DataSet GetPatInfo(decimal patInHosId, string patInHosCode)
        {
            return Dal.SelectPatInfo(patInHosId, patInHosCode);
        }

        /// <summary>
        /// 登记陪护人，model.CaregiversId 为新ID
        /// </summary>
        public bool AddCaregiversInfo(CaregiversInfo model)
        {
            return Dal.InsertCaregiversInfo(model);
        }

        public bool UpdateCaregiversInfo(CaregiversInfo model)
        {
            return Dal.UpdateCaregiversInfo(model);
        }

        /// <summary>
        /// 作废陪护人（结束陪护）
        /// </summary>
        public bool InvalidCaregiversInfo(decimal caregiversId)
        {
            // Voiding records the current user and time from hisDataObj.
            return Dal.InvalidCaregiversInfo(caregiversId, hisDataObj.UserSysId, hisDataObj.DateTimeNow);
        }

        public bool ModifyCaregiversTermOfValidity(CaregiversInfo model)
        {
            // Only CaregiversId and termOfValidity are read from the model.
            return Dal.UpdateTermOfValidity(model.CaregiversId, model.termOfValidity);
        }

        /// <summary>
        /// 记下陪护人一次进入
        /// </summary>
        public bool AddCaregiversLog(CaregiversInfo model)
        {
            // The log time is the current time, not a value taken from the model.
            return Dal.InsertCaregiversLog(model, hisDataObj.DateTimeNow);
        }

        public DataSet GetCaregiversLog(decimal caregiversId)
        {
            return Dal.SelectCaregiversLog(caregiversId);
        }

        /// <summary>
        /// Every access calls GetDALInstance again.
        /// </summary>
        private ICaregiversInfoDAL Dal
        {
            get { return GetDALInstance<ICaregiversInfoDAL>(); }
        }
    }
}

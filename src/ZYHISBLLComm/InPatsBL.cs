/*
 * Handles inpatient records: lookups by patient, admission, code or outpatient id, edits to
 * patient and extended data, and checks on network registration and certificates. Most methods
 * return the DAL's result directly. A few build on each other: the all-status record lookup checks
 * in-hospital records before discharged ones, and the name lookup builds on it. The extended-info
 * getter substitutes a default object so callers never get null.
 */
using System.Data;
using ZYHISDAL.COMM;
using ZYHISDAL.In;
using ZYHISModel;
using ZYHISModel.Message;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 住院患者业务
    /// </summary>
    public class InPatsBL : AbstractBLL
    {
        public InPatsBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public InPatsBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        public InPats GetInPats(decimal inPatId)
        {
            return GetDALInstance<IInPatsDAL>().SelectInPats(inPatId);
        }

        /// <summary>
        /// 按住院号取入院记录
        /// </summary>
        public PatInHospital GetPatInHosInfoByInHosCode(string patInHosCode)
        {
            return GetDALInstance<IInPatsDAL>().SelectPatInHospitalByCode(patInHosCode);
        }

        /// <summary>
        /// 取出院病案
        /// </summary>
        public PatInHospital GetPatOutHospital(decimal patInHosId)
        {
            return GetDALInstance<IInPatsDAL>().SelectPatOutHospital(patInHosId);
        }

        /// <summary>
        /// 修改住院患者；性别小于 0 时保留原性别
        /// </summary>
        public bool ModiInPats(ParamInPats param)
        {
            IInPatsDAL dal = GetDALInstance<IInPatsDAL>();
            InPats model = param.InPatsModel;
            // A negative Sex means "keep the stored value": the stored sex is copied onto the
            // caller's model object before the update, so -1 becomes whatever sex is on file.
            if (model.Sex < 0)
            {
                InPats old = dal.SelectInPats(model.InPatId);
                if (old == null)
                {
                    // With no stored patient there is nothing to keep, so the update is skipped
                    // and false is returned.
                    return false;
                }
                model.Sex = old.Sex;
            }
            return dal.UpdateInPats(model);
        }
    

        /// <summary>
        /// 在院记录，没有时为 null
        /// </summary>
        public PatInHospital GetPatInHospital(decimal patInHosId)
        {
            return GetDALInstance<IInPatsDAL>().SelectPatInHospital(patInHosId);
        }

        /// <summary>
        /// 住院患者姓名
        /// </summary>
        public string GetInPatNameByHosId(decimal patInHosId)
        {
            return GetDALInstance<IInPatsDAL>().SelectInPatNameByHosId(patInHosId);
        }

        /// <summary>
        /// 住院扩展信息，没有时按未搁置
        /// </summary>
        public PatInHosExtended GetPatInHosExtended(decimal patInHosId)
        {
            // Never returns null: a missing row yields a new object holding only PatInHosId, with
            // every other field at its default.
            return GetDALInstance<IInPatsDAL>().SelectPatInHosExtended(patInHosId) ?? new PatInHosExtended { PatInHosId = patInHosId };
        }

        /// <summary>
        /// 按特殊医嘱改患者病情（2 病危 3 病重）
        /// </summary>
        public bool ModiInHosExtendedByPat(decimal patInHosId, int patCondition)
        {
            return GetDALInstance<IInPatsDAL>().UpdatePatCondition(patInHosId, patCondition);
        }

        /// <summary>
        /// 门诊患者最近的住院患者记录，没有住过院时为 null
        /// </summary>
        public InPats GetInPatsByOutPatId(decimal outPatId)
        {
            return GetDALInstance<IInPatsDAL>().SelectInPatsByOutPatId(outPatId);
        }

        /// <summary>
        /// 安床后更新住院扩展信息：搁置标志、护理等级
        /// </summary>
        public bool ModiPatInHospitalExetendForSetBed(decimal patInHosId, int flageShelve, int nursingClass)
        {
            return GetDALInstance<IInPatsDAL>().UpdatePatInHosExtendedForSetBed(patInHosId, flageShelve, nursingClass);
        }

        /// <summary>
        /// 在院或已出院患者的入院记录，都没有时为 null
        /// </summary>
        public PatInHospital GetAllHosPatByHosId(decimal patInHosId)
        {
            IInPatsDAL dal = GetDALInstance<IInPatsDAL>();
            // An in-hospital record wins; the discharged record is read only when there is none.
            return dal.SelectPatInHospital(patInHosId) ?? dal.SelectPatOutHospital(patInHosId);
        }

        /// <summary>
        /// 在院或已出院患者的姓名，没有时为 ""
        /// </summary>
        public string GetAllHosPatNameByHosId(decimal patInHosId)
        {
            PatInHospital patInHospital = GetAllHosPatByHosId(patInHosId);
            // A missing record at either step yields "" rather than null.
            InPats inPats = patInHospital == null ? null : GetInPats(patInHospital.InPatId);
            return inPats == null ? "" : inPats.InPatName;
        }

        /// <summary>
        /// 入院记录及患者姓名、性别（患者信息视图）
        /// </summary>
        public DataSet GetPatInInfoViewByPatInHosId(string patInHosId)
        {
            return GetDALInstance<IInPatsDAL>().SelectPatInInfoViewByPatInHosId(patInHosId);
        }

        /// <summary>
        /// 门诊患者最近一次入院的住院号，没有时为 ""
        /// </summary>
        public string GetInPatHosCodeByOutPatID(decimal outPatId)
        {
            return GetDALInstance<IInPatsDAL>().SelectInPatHospitalCodeByOutPatId(outPatId, "");
        }

        /// <summary>
        /// 住院号的各次入院信息（patInHosId 为 -1 时不限），最近的在前
        /// </summary>
        public System.Data.DataSet GetPatAllInfoByCode(string patInHosCode, decimal patInHosId)
        {
            return GetDALInstance<IInPatsDAL>().SelectPatInfo(patInHosCode, "", "0", "0", patInHosId);
        }

        /// <summary>
        /// 住院患者在 [from, to] 内的入院次数；timeType 1 按入院时间，其余按登记时间
        /// </summary>
        public decimal GetPatInTimes(decimal inPatId, int timeType, System.DateTime from, System.DateTime to)
        {
            return GetDALInstance<IInPatsDAL>().SelectPatInTimes(inPatId, timeType, from, to);
        }

        /// <summary>
        /// 写入待发手机短信
        /// </summary>
        public bool AddPhoneMessageRecord(PhoneMessageModel phoneMessage)
        {
            return GetDALInstance<IPhoneMessageDAL>().InsertPhoneMessage(phoneMessage);
        }

        /// <summary>
        /// 是否须采集证件（联网登记的患者须采集）
        /// </summary>
        public bool CheckInPatIsCertificates(decimal patInHosId, decimal inPatId)
        {
            // Certificates are required exactly when the patient is network-registered, so this
            // returns the same value as that check.
            return CheckInPatIsNetworkRegByPatIdOrHosId(patInHosId, inPatId);
        }

        /// <summary>
        /// 本次入院采集的证件（AUDIT_STATE 0 未审核）
        /// </summary>
        public DataSet GetAllPatCertificatesByPatInHosId(decimal patInHosId, decimal inPatId)
        {
            return GetDALInstance<IOutHospitalDAL>().SelectPatCertificates(patInHosId, inPatId);
        }

        /// <summary>
        /// 是否已联网登记；patInHosId 不大于 0 时按住院患者最近一次入院
        /// </summary>
        public bool CheckInPatIsNetworkRegByPatIdOrHosId(decimal patInHosId, decimal inPatId)
        {
            return GetDALInstance<IOutHospitalDAL>().SelectIsNetworkReg(patInHosId, inPatId);
        }

        /// <summary>
        /// 入院患者的门诊卡号（OUT_CARD_NO）与姓名（IN_PAT_NAME），当前卡在前
        /// </summary>
        public DataSet GetOutCardsByPatId(decimal patInHosId)
        {
            return GetDALInstance<IOutHospitalDAL>().SelectOutCardsByPatInHosId(patInHosId);
        }
    

        /// <summary>
        /// 在院或已出院患者的基本信息（inPatName、sex、patInHosCode）
        /// </summary>
        public DataTable GetAllPatEntityByPatInHosId(decimal patInHosId)
        {
            return GetDALInstance<IInPatsDAL>().SelectAllPatEntity(patInHosId);
        }
    }
}

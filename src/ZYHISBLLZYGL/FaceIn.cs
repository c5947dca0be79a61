using System;
using ZYHISBLLComm;
using ZYHISDAL;
using ZYHISDAL.In;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLZYGL
{
    /// <summary>
    /// 住院管理：住院号、入院登记、在院与出院次数
    /// </summary>
    public class FaceIn : AbstractBLL
    {
        public FaceIn(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 新的住院号：按号类（"2" 住院号）各自流水，8 位
        /// </summary>
        public string GetInPatCodes(string codeType)
        {
            return GetDALInstance<ICreateSerial>().GetNewSerial("PAT_IN_HOS_CODE_" + codeType).ToString("00000000");
        }

        /// <summary>
        /// 住院患者在院的入院记录数
        /// </summary>
        public int GetInHospitalCount(decimal inPatId)
        {
            return GetDALInstance<IInPatsDAL>().SelectInHospitalCount(inPatId);
        }

        /// <summary>
        /// 出院病案，没有时为 null
        /// </summary>
        public PatInHospital GetPatOutHospital(decimal patInHosId)
        {
            return GetDALInstance<IInPatsDAL>().SelectPatOutHospital(patInHosId);
        }

        /// <summary>
        /// 住院患者的出院次数
        /// </summary>
        public int GetOutHospitalCount(decimal inPatId)
        {
            return GetDALInstance<IInPatsDAL>().SelectOutHospitalCount(inPatId);
        }

        /// <summary>
        /// 住院号的出院次数
        /// </summary>
        public int GetOutHospitalCount(string patInHosCode)
        {
            return GetDALInstance<IInPatsDAL>().SelectOutHospitalCountByCode(patInHosCode);
        }

        /// <summary>
        /// 住院患者变更日志记下的治疗次数
        /// </summary>
        public int GetInPatChangeLog(decimal inPatId)
        {
            return GetDALInstance<IInPatsDAL>().SelectInPatChangeLogTreatTimes(inPatId);
        }

        /// <summary>
        /// 住院号已登记的入院次数
        /// </summary>
        public int GetPatInHospitalLog(string patInHosCode)
        {
            return GetDALInstance<IInPatsDAL>().SelectPatInHospitalCountByCode(patInHosCode);
        }

        /// <summary>
        /// 新住院患者入院登记：写入住院患者、入院记录与入院扩展信息（一个事务）。isBaby 时入院记录的母亲为 motherPatInHosId。
        /// 成功返回 ""，backValue 为新的入院ID；失败返回原因
        /// </summary>
        public string AddNewInPats(ParamInPats paramInPats, bool isBaby, out string backValue, decimal motherPatInHosId)
        {
            if (isBaby)
            {
                paramInPats.PatInHospitalModel.PatMotherId = motherPatInHosId;
            }
            return SavePatInHos(paramInPats, true, out backValue);
        }

        /// <summary>
        /// 已有住院患者再次入院：修改住院患者，写入新的入院记录与入院扩展信息（一个事务）。返回同 AddNewInPats
        /// </summary>
        public string AddNewInPatsByEdit(ParamInPats paramInPats, bool isBaby, out string backValue)
        {
            return SavePatInHos(paramInPats, false, out backValue);
        }

        private string SavePatInHos(ParamInPats paramInPats, bool isNewInPat, out string backValue)
        {
            backValue = "";
            Transfer tran = new Transfer();
            try
            {
                IInPatsDAL dal = GetDALInstance<IInPatsDAL>(tran);
                ICreateSerial serial = GetDALInstance<ICreateSerial>(tran);
                InPats inPats = paramInPats.InPatsModel;
                PatInHospital patIn = paramInPats.PatInHospitalModel;
                PatInHosExtended extended = paramInPats.PatInHosExtendedModel;
                if (isNewInPat)
                {
                    inPats.InPatId = serial.GetNewSerial("IN_PAT_ID");
                    tran.LastOperationSuccess = dal.InsertInPats(inPats);
                }
                else
                {
                    tran.LastOperationSuccess = dal.UpdateInPats(inPats);
                }
                patIn.InPatId = inPats.InPatId;
                patIn.PatInHosId = serial.GetNewSerial("PAT_IN_HOS_ID");
                extended.PatInHosId = patIn.PatInHosId;
                tran.LastOperationSuccess = tran.LastOperationSuccess && dal.InsertPatInHospital(patIn, inPats.OutPatId)
                    && dal.InsertPatInHosExtended(extended) && dal.InsertInPatChangeLog(inPats.InPatId, inPats.TreatTimes, hisDataObj.UserSysId, hisDataObj.DateTimeNow);
                if (!tran.ExecuteAll())
                {
                    return "入院登记保存失败";
                }
                backValue = patIn.PatInHosId.ToString();
                return "";
            }
            catch (Exception ex)
            {
                tran.RollbackTran();
                return ex.Message;
            }
        }
    }
}

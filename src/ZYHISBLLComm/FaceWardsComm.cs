/*
 * Serves ward and bed operations: lookups of beds, ward limits, bed charge settings and pending
 * transfers, plus two bed-assignment flows. Both InPatChangeBed overloads validate the target with
 * CheckTargetBed, free the patient's previous bed and mark the target as taken. They then write
 * the patient's bed, clinic and doctor data and add a bed use record, chaining these writes with
 * && so the first failure stops the rest. The first overload takes a prepared record and patient
 * model. The second builds both from the occupied source bed and its clinic row, then reports
 * whether the charge doctor changed.
 */
using System;
using System.Data;
using ZYHISBLLComm.Wards;
using ZYHISDAL.Bed;
using ZYHISDAL.In;
using ZYHISDAL.Wards;
using ZYHISModel;
using ZYHISModel.Bed;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 病区、床位公共业务
    /// </summary>
    public class FaceWardsComm : AbstractBLL
    {
        public FaceWardsComm(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public FaceWardsComm(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 医养床位对应的 HIS 床位，没有时为 null
        /// </summary>
        public HisBedVsYyBed SelectHisVsYyBed(string yyBedId)
        {
            return GetDALInstance<IBedDAL>().SelectHisVsYyBed(yyBedId);
        }

        public bool InsertHisVsYyBed(HisBedVsYyBed hisBedVsYyBed)
        {
            return GetDALInstance<IBedDAL>().InsertHisVsYyBed(hisBedVsYyBed);
        }

        /// <summary>
        /// 科室所属的病区（WARD_ID、WARD_NAME、SEX_LIMIT、AGE_LIMIT）；wardId 不为空时只取该病区
        /// </summary>
        public DataSet QueryWardSpecialInfoByDocDept(string docDeptId, string wardId)
        {
            return GetDALInstance<IWardDAL>().SelectWardSpecialByDept(docDeptId, wardId);
        }

        /// <summary>
        /// 病区收治限制，没有设置时为 null
        /// </summary>
        public WardSpecial SelectWardSpecial(string wardId)
        {
            return GetDALInstance<IWardDAL>().SelectWardSpecial(wardId);
        }
    

        /// <summary>
        /// 床位，没有时为 null
        /// </summary>
        public Bed GetBedInfoById(decimal bedId)
        {
            return GetDALInstance<IBedDAL>().SelectBedById(bedId);
        }

        /// <summary>
        /// 患者的在床状态：0 未安床 1 在床 2 包床，没有该入院记录时为 -1
        /// </summary>
        public int GetInPatBedStatus(decimal patInHosId)
        {
            return GetDALInstance<IInPatsDAL>().SelectPatInBedStatus(patInHosId);
        }

        /// <summary>
        /// 床位指派的住院医师（IN_HOS_DOC_ID）
        /// </summary>
        public DataTable GetInHodDocByBedId(decimal bedId)
        {
            return GetDALInstance<IBedDAL>().SelectInHosDocByBedId(bedId);
        }

        /// <summary>
        /// 患者本次住院的三级检诊（经治医师）
        /// </summary>
        public DataSet GetPatClinicInfoListByHosIdAndPatId(decimal patInHosId, decimal inPatId)
        {
            return GetDALInstance<IPatClinicanDAL>().SelectPatClinicInfoList(patInHosId, inPatId);
        }

        /// <summary>
        /// 安床：目标床位须是本病区的空床；患者原占的床位腾空，目标床位改为 bedStatus，
        /// 入院记录记下床位、在院科室与主治医生，写床位使用记录与临床信息日志。不能安床时 errMsg 为原因
        /// </summary>
        public bool InPatChangeBed(ParamPatChangeBed param, ref string errMsg)
        {
            IBedDAL bedDal = GetDALInstance<IBedDAL>();
            BedUseRecord record = param.bedUseRecordModel;
            // record.DeptId is compared with the bed's WardId, so the record must carry the ward
            // id in that field.
            string reason = CheckTargetBed(bedDal.SelectBedById(record.BedId), record.DeptId);
            if (reason != "")
            {
                errMsg = reason;
                return false;
            }
            // The old bed is vacated only when it is set, differs from the target and is still
            // held by this patient. A missing old bed is skipped, but a failed vacate returns
            // before the target is touched and leaves errMsg unchanged.
            if (record.BedIdSource > 0 && record.BedIdSource != record.BedId)
            {
                ZYHISModel.Bed.Bed source = bedDal.SelectBedById(record.BedIdSource);
                if (source != null && source.BedPatInId == param.PatInHosId && !bedDal.UpdateBedStatus(source.BedId, 0, -1))
                {
                    return false;
                }
            }
            PatInHospital patInHospital = param.PatInHospitalModel;
            // The writes run in this order and stop at the first false; this method undoes none of
            // the earlier ones. A null clinic log model counts as success.
            return bedDal.UpdateBedStatus(record.BedId, param.bedStatus, param.PatInHosId)
                && bedDal.UpdateInPatBedNo(param.PatInHosId, record.BedId, param.bedStatus)
                && GetDALInstance<IInPatsDAL>().UpdatePatInHosClinic(param.PatInHosId, patInHospital.PatClinicId, patInHospital.PatInChargeDocId)
                && bedDal.InsertBedUseRecord(record)
                && (param.PatClinicInfoLogModel == null || GetDALInstance<IPatClinicanDAL>().InsertPatClinicInfoLog(param.PatClinicInfoLogModel));
        }

        /// <summary>
        /// 换床：把原床位上的患者换到同病区的空床，原床位腾空；在院科室、经治医师、护理等级按 changeBedType 更新，
        /// 写床位使用记录（事件类型 eventTypeId，操作类型为换床类型）。不能换床时 returnMsg 为原因；
        /// cureSwitch 为 "1" 表示主治医师随换床变了，否则 "0"
        /// </summary>
        public bool InPatChangeBed(int bedIdSource, int bedId, string userSysId, int eventTypeId, PatChangeBedType changeBedType,
            ref string returnMsg, ref string cureSwitch)
        {
            IBedDAL bedDal = GetDALInstance<IBedDAL>();
            ZYHISModel.Bed.Bed source = bedDal.SelectBedById(bedIdSource);
            // A status of 0 or no patient id on the source bed means there is nobody to move.
            if (source == null || source.BedStatus == 0 || source.BedPatInId <= 0)
            {
                returnMsg = "原床位上没有患者！";
                return false;
            }
            // The target must be in the source bed's ward, so this overload never moves a patient
            // across wards.
            string reason = CheckTargetBed(bedDal.SelectBedById(bedId), source.WardId);
            if (reason != "")
            {
                returnMsg = reason;
                return false;
            }
            decimal patInHosId = source.BedPatInId;
            IInPatsDAL inPatsDal = GetDALInstance<IInPatsDAL>();
            IPatClinicanDAL clinicDal = GetDALInstance<IPatClinicanDAL>();
            PatInHospital patInHospital = inPatsDal.SelectPatInHospital(patInHosId);
            if (patInHospital == null)
            {
                returnMsg = "原床位上的患者没有入院记录！";
                return false;
            }
            DataTable clinic = clinicDal.SelectPatClinicInfoList(patInHosId, patInHospital.InPatId).Tables[0];
            // The first clinic row supplies the chief doctor, which is kept unchanged in the saved
            // doctors, and the old charge doctor. Without rows the chief doctor is "" and the old
            // charge doctor falls back to the admission record.
            string chiefDocId = clinic.Rows.Count > 0 ? clinic.Rows[0]["CHIEF_DOC_ID"].ToString() : "";
            string oldChargeDocId = clinic.Rows.Count > 0 ? clinic.Rows[0]["PAT_IN_CHARGE_DOC_ID"].ToString() : patInHospital.PatInChargeDocId ?? "";
            // CreateTime uses hisDataObj's clock when it is present, otherwise the database time.
            BedUseRecord record = new BedUseRecord
            {
                BedId = bedId,
                BedIdSource = bedIdSource,
                BedPatInId = patInHosId,
                DeptId = source.WardId,
                EventTypeId = eventTypeId,
                OperateTypeId = changeBedType.ChangeBedType,
                OperatorId = userSysId,
                CreateTime = hisDataObj == null ? DataBaseInfo.GetDataBaseNow() : hisDataObj.DateTimeNow
            };
            PatClinican doctors = new PatClinican
            {
                PatInHosId = patInHosId,
                InPatId = patInHospital.InPatId,
                ChiefDocId = chiefDocId,
                PatInChargeDocId = changeBedType.PatInChargeDocId,
                InHosDocId = changeBedType.PatInHosDocId,
                ManageBedNurseId = changeBedType.ManageBedNurseId
            };
            // The source bed is vacated before the target is filled, and the chain stops at the
            // first false without undoing the earlier steps.
            bool done = bedDal.UpdateBedStatus(bedIdSource, 0, -1)
                && bedDal.UpdateBedStatus(bedId, 1, patInHosId)
                && bedDal.UpdateInPatBedNo(patInHosId, bedId, 1)
                && inPatsDal.UpdatePatInHosClinic(patInHosId, changeBedType.PatClinicId, changeBedType.PatInChargeDocId)
                && clinicDal.SavePatClinicDoctors(doctors)
                && bedDal.InsertBedUseRecord(record);
            if (done)
            {
                // Nursing class and the cleared shelve flag are written only after every step
                // succeeded, and their result does not change the return value.
                inPatsDal.UpdatePatInHosExtendedForSetBed(patInHosId, 0, changeBedType.NursingClass);
                // A null new doctor counts as "". Old "D1" with new "D1" gives "0", old "" with
                // new null gives "0", and old "D1" with new "D2" gives "1". On failure cureSwitch
                // keeps its incoming value.
                cureSwitch = (changeBedType.PatInChargeDocId ?? "") == oldChargeDocId ? "0" : "1";
            }
            return done;
        }

        /// <summary>
        /// 患者是否已记下首次安床时间
        /// </summary>
        public bool SelectPatientSetBedTime(decimal patInHosId)
        {
            // Only a null result counts as no set-bed time.
            return GetDALInstance<IInPatsDAL>().SelectSetBedTime(patInHosId) != null;
        }

        /// <summary>
        /// 以床位使用记录的时间记下患者的首次安床时间
        /// </summary>
        public bool UpdateSetBedTime(BedUseRecord bedUseRecord)
        {
            return GetDALInstance<IInPatsDAL>().UpdateSetBedTime(bedUseRecord.BedPatInId, bedUseRecord.CreateTime);
        }

        /// <summary>
        /// 保存患者的经治医师（第一责任医师、主治医师、住院医师、管床护士）
        /// </summary>
        public bool InPatClinicInfoSave(PatClinican patClinican)
        {
            return GetDALInstance<IPatClinicanDAL>().SavePatClinicDoctors(patClinican);
        }

        /// <summary>
        /// 目标床位不能用的原因：不存在、不是该病区的、不是空床；能用时为 ""
        /// </summary>
        private static string CheckTargetBed(ZYHISModel.Bed.Bed bed, string wardId)
        {
            // The checks run in this order, so a bed in another ward reports the ward reason even
            // when it is also occupied.
            if (bed == null)
            {
                return "目标床位不存在！";
            }
            if (bed.WardId != wardId)
            {
                return "目标床位不是本病区的床位！";
            }
            return bed.BedStatus != 0 ? "目标床位不是空床！" : "";
        }

        /// <summary>
        /// 床位（带床位级别名称 BED_CLASS_NAME）；wardId 不大于 0 时不限病区，bedId 可为ID串
        /// </summary>
        public DataSet GetBedsInfoFromSingleWardByBedId(int wardId, string bedId)
        {
            // A wardId of 0 or below is sent as "", which the summary above treats as no ward
            // limit.
            return GetDALInstance<IBedDAL>().SelectBedsByIds(wardId > 0 ? wardId.ToString() : "", bedId);
        }

        /// <summary>
        /// 床位的费用设置
        /// </summary>
        public DataSet GetBedChargeConfig(int bedId)
        {
            return GetDALInstance<IBedDAL>().SelectBedChargeConfig(bedId);
        }

        public bool AddBedChargeConfig(BedChargeConfig config)
        {
            return GetDALInstance<IBedDAL>().InsertBedChargeConfig(config);
        }

        /// <summary>
        /// 改费用设置的在床、包床、启用收费标志
        /// </summary>
        public bool ModiBedChargeConfigForUse(BedChargeConfig config)
        {
            return GetDALInstance<IBedDAL>().UpdateBedChargeConfigFlags(config);
        }

        public bool DelBedChargeConfigForUse(decimal autoId, int bedId)
        {
            return GetDALInstance<IBedDAL>().DeleteBedChargeConfig(autoId, bedId);
        }

        /// <summary>
        /// 是否有未完成的转科
        /// </summary>
        public bool OutExistsChangeRecordNoComplete(decimal patInHosId)
        {
            return GetDALInstance<IOutHospitalDAL>().ExistsChangeRecordNoComplete(patInHosId, 1);
        }

        /// <summary>
        /// 是否有未完成的转病区（不转科）
        /// </summary>
        public bool ExistsOnlyChangeRecordNoComplete(decimal patInHosId)
        {
            return GetDALInstance<IOutHospitalDAL>().ExistsChangeRecordNoComplete(patInHosId, 2);
        }
    

        /// <summary>
        /// 病区中有待抄转医嘱的在院患者
        /// </summary>
        public DataSet QueryInPatForCopyDocOrder(string wardId)
        {
            return GetDALInstance<ZYHISDAL.Clinic.IDocOrderDAL>().SelectInPatForCopyDocOrder(wardId);
        }

        /// <summary>
        /// 病区中在床的在院患者（PAT_IN_HOS_ID、BED_ID）
        /// </summary>
        public DataSet QueryBedListInPat(string wardId)
        {
            return GetDALInstance<ZYHISDAL.In.IInPatsDAL>().SelectInPatsInWardBeds(wardId);
        }
    }
}

/*
 * Captures an operation notice for an inpatient, linked to a surgery request by SurgeryReqId and
 * to the patient and the hospital stay by InPatId and PatInHosId. It records the scheduled time,
 * room and bed, the surgical, anaesthesia and nursing staff, diagnoses before and after surgery,
 * wound and infection details, and anaesthesia events. Staff are stored as ID strings in numbered
 * slots, such as four helper doctors and several nurse slots, so any slot not in use is simply
 * left unset.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 住院手术通知单（表 IN_SURGERY_INFORM）
    /// </summary>
    public class InSurgeryInform
    {
        public decimal SurgeryInformId { get; set; }

        /// <summary>
        /// 手术申请单ID
        /// </summary>
        public decimal SurgeryReqId { get; set; }

        public string HospitalId { get; set; }

        public decimal InPatId { get; set; }

        public decimal PatInHosId { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime SurTime { get; set; }

        public string SurgeryBed { get; set; }

        public string SurgeryRoom { get; set; }

        /// <summary>
        /// 巡回护士
        /// </summary>
        public string CircuitNurseId { get; set; }

        /// <summary>
        /// 洗手护士
        /// </summary>
        public string ScrubNurseId { get; set; }

        /// <summary>
        /// 器械护士
        /// </summary>
        public string InstrumentNurseId { get; set; }

        /// <summary>
        /// 麻醉医生
        /// </summary>
        public string AnesthetistDocId { get; set; }

        public int AnesthesiaTypeId { get; set; }

        public string Memo { get; set; }

        public string OperatorId { get; set; }

        public string OperatorDeptId { get; set; }

        public bool IsInvalid { get; set; }

        /// <summary>
        /// SurgeryType and SurgeryClassId are separate integer codes, and PushMoney is a stored
        /// amount that this class does not compute from SurgeryClassId.
        /// </summary>
        public int SurgeryType { get; set; }

        /// <summary>
        /// 提成金额（取自手术级别）
        /// </summary>
        public decimal PushMoney { get; set; }

        public int SurgeryClassId { get; set; }

        /// <summary>
        /// 是否门诊手术
        /// </summary>
        public bool IsInMz { get; set; }

        /// <summary>
        /// 术前诊断
        /// </summary>
        public string DiagBeforOption { get; set; }

        /// <summary>
        /// 术后诊断
        /// </summary>
        public string DiagAfterOption { get; set; }

        /// <summary>
        /// 切口类型
        /// </summary>
        public string CutType { get; set; }

        /// <summary>
        /// 是否感染
        /// </summary>
        public bool IsInfect { get; set; }

        /// <summary>
        /// 助手医生
        /// </summary>
        public string AideDoc1 { get; set; }

        public string AideDoc2 { get; set; }

        public string AideDoc3 { get; set; }

        public string AideDoc4 { get; set; }

        public string AnesthetistAideId { get; set; }

        public string ScrubNurseId2 { get; set; }

        public string CircuitNurseId2 { get; set; }

        public string CircuitNurseId3 { get; set; }

        /// <summary>
        /// TotalAmount is stored as given, and nothing here sums it from charges.
        /// </summary>
        public decimal TotalAmount { get; set; }

        public string SexName { get; set; }

        public string DeptName { get; set; }

        /// <summary>
        /// 是否分台
        /// </summary>
        public bool IsSeparate { get; set; }

        public string Age { get; set; }

        /// <summary>
        /// IsInMzInHos is an int held apart from the boolean IsInMz, and the class does not keep
        /// the two consistent.
        /// </summary>
        public int IsInMzInHos { get; set; }

        /// <summary>
        /// 麻醉意外事件
        /// </summary>
        public string AnesthesiaUnexpectedEventsId { get; set; }

        /// <summary>
        /// AnesthosiaUnexpectedEventsContent is a free-text field beside the event ID above; the
        /// two property names are spelled differently, so copy them exactly when binding by name.
        /// </summary>
        public string AnesthosiaUnexpectedEventsContent { get; set; }

        /// <summary>
        /// ASA 分级
        /// </summary>
        public int AnesthosiaScaleAsaId { get; set; }

        /// <summary>
        /// 拟施手术名称
        /// </summary>
        public string PreOptionName { get; set; }
    }
}

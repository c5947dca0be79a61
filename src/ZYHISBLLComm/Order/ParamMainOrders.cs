/*
 * Holds everything needed to create or save one outpatient prescription: the main orders, patient
 * and card, Western and Chinese diagnoses, header text, agent details and herbal usage fields. It
 * has no constructor, so each collection is null until the caller sets it; AddOutPrescriptionInfo,
 * SaveOutPrescription and ProcessRegisterInfo in AbstractOutPrescription take it as input.
 */
using System;
using System.Collections.Generic;
using ZYHISModel;

namespace ZYHISBLLComm.Order
{
    /// <summary>
    /// 门诊处方保存参数
    /// </summary>
    public class ParamMainOrders
    {
        /// <summary>
        /// The main orders saved under this prescription; adding a prescription writes the new
        /// prescription code back onto each of them.
        /// </summary>
        public IList<MainOrders> MainOrdersList { get; set; }

        public int SpecialType { get; set; }

        public decimal PatId { get; set; }

        public decimal CardId { get; set; }

        public string PrescriptionType { get; set; }

        /// <summary>
        /// Diagnosis ID to name; AddOutPrescriptionInfo treats the first entry as the main
        /// diagnosis.
        /// </summary>
        public IDictionary<decimal, string> Diagnose { get; set; }

        public string PrescriptionMemo { get; set; }

        public DateTime SufferData { get; set; }

        public decimal SymptomId { get; set; }

        public string SymptomName { get; set; }

        public int SaveType { get; set; }

        public int PrintCount { get; set; }

        /// <summary>
        /// 自定义处方类别，-1 为无
        /// </summary>
        public string PresCustomClassId { get; set; }

        /// <summary>
        /// 病情摘要
        /// </summary>
        public string DiseaseSummary { get; set; }

        /// <summary>
        /// 中医诊断
        /// </summary>
        public Dictionary<decimal, string> ChinaDiagnose { get; set; }

        /// <summary>
        /// 是否把诊断记入处方（第三方调用时为 false）
        /// </summary>
        public bool IsNeedSaveDiagnosis { get; set; }

        /// <summary>
        /// 医嘱沿用传入的组号
        /// </summary>
        public bool IsUseOldOrderMainId { get; set; }

        /// <summary>
        /// 代办人姓名、身份证号
        /// </summary>
        public string AgentName { get; set; }

        /// <summary>
        /// Pairs with AgentName and AgentPhone for the person acting on the patient's behalf.
        /// </summary>
        public string AgentIDCard { get; set; }

        public IList<OutPrescriptionOintmentSide> ListOintmentSides { get; set; }

        /// <summary>
        /// 处方的医生接诊记录（保存处方时取自第一条医嘱）
        /// </summary>
        public decimal DocRegisterId { get; set; }
    

        public decimal PatWeight { get; set; }

        /// <summary>
        /// 代办人电话
        /// </summary>
        public string AgentPhone { get; set; }

        /// <summary>
        /// 特殊病种（DRG）ID，-1 为没有
        /// </summary>
        public string SpecialDrgID { get; set; }

        /// <summary>
        /// 处方的门诊诊断
        /// </summary>
        public OutPatDiagnose OutPatDiagnoseModel { get; set; }

        /// <summary>
        /// 诊断串
        /// </summary>
        public string DiagStr { get; set; }

        /// <summary>
        /// 中药处方：用法、用法说明、剂数、每日剂数、加水量、煎药方法、外敷方式及说明
        /// </summary>
        public string UsageId { get; set; }

        public string UsageMemo { get; set; }

        public int SetCount { get; set; }

        public int SetCountPerDay { get; set; }

        public decimal DecoctWithWater { get; set; }

        public decimal DecoctingMethodId { get; set; }

        public decimal OintmentSideTypeId { get; set; }

        public string OintmentSideMemo { get; set; }
    }
}

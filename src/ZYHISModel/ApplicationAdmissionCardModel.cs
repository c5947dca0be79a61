/*
 * Holds one admission request (admission card) as a plain property bag. It covers the patient's
 * identity and contact details from the outpatient side, and the diagnosis and condition. It also
 * carries the requested inpatient department and ward, prepayment and admission way, and the
 * request's status, source, introducer and validity category. There is no behaviour: ids are
 * decimal or string, and coded values are int.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 入院申请（住院证，表 APPLICATION_ADMISSION_CARD）
    /// </summary>
    public class ApplicationAdmissionCardModel
    {
        /// <summary>
        /// AdmissionCardId is the request's key; OutPatId ties it to the outpatient patient.
        /// </summary>
        public decimal AdmissionCardId { get; set; }

        public decimal OutPatId { get; set; }

        public string PatientName { get; set; }

        public string Sex { get; set; }

        public string Age { get; set; }

        public string AgeUnit { get; set; }

        /// <summary>
        /// Brithday is a non-nullable DateTime, so an unset value reads as DateTime.MinValue; Age
        /// and AgeUnit are held separately as text.
        /// </summary>
        public DateTime Brithday { get; set; }

        /// <summary>
        /// 门诊科室
        /// </summary>
        public string MzDeptId { get; set; }

        /// <summary>
        /// 身份证号
        /// </summary>
        public string IcCardNo { get; set; }

        public string OutPhoneNo { get; set; }

        public decimal AddressId { get; set; }

        public string OthersContacts { get; set; }

        public int RelationShip_Id { get; set; }

        /// <summary>
        /// The diagnosis is kept both as an id and as its name text in DiagnoSis_Name.
        /// </summary>
        public decimal DiagnoSis_Id { get; set; }

        public string DiagnoSis_Name { get; set; }

        /// <summary>
        /// 病情
        /// </summary>
        public string Condition { get; set; }

        /// <summary>
        /// 住院科室
        /// </summary>
        public string Zy_Dept_Id { get; set; }

        /// <summary>
        /// 预交金额
        /// </summary>
        public decimal Prepay_Amount { get; set; }

        public string Apply_Doc_Id { get; set; }

        /// <summary>
        /// 申请状态：0 已申请
        /// </summary>
        public int Apply_Status { get; set; }

        public int InHosType { get; set; }

        public string Profession { get; set; }

        public string Station { get; set; }

        public string CashType { get; set; }

        public string Memo { get; set; }

        public int CustomId { get; set; }

        /// <summary>
        /// 入院来源：2 预约入院
        /// </summary>
        public int AdmissionFrom { get; set; }

        /// <summary>
        /// The requested ward is stored apart from the inpatient department Zy_Dept_Id.
        /// </summary>
        public string InWardId { get; set; }

        public string PatInHosWay { get; set; }

        /// <summary>
        /// 介绍人
        /// </summary>
        public string Introducer { get; set; }

        /// <summary>
        /// 申请有效期类别
        /// </summary>
        public int ValidityID { get; set; }
    }
}

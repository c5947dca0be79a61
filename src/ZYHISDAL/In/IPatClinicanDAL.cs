using System.Data;
using ZYHISModel;
using ZYHISModel.Event;

namespace ZYHISDAL.In
{
    /// <summary>
    /// 三级检诊（表 PAT_CLINICAN）、临床信息日志（表 PAT_CLINIC_INFO_LOG）
    /// </summary>
    public interface IPatClinicanDAL
    {
        /// <summary>
        /// 患者本次住院的三级检诊，没有时为 null
        /// </summary>
        PatClinican SelectPatClinican(decimal patInHosId, decimal inPatId);

        /// <summary>
        /// 写入或更新患者的其他诊断
        /// </summary>
        bool SavePatClinican(PatClinican patClinican);

        /// <summary>
        /// 写入或更新患者的经治医师（第一责任医师、主治医师、住院医师、管床护士），其他诊断不变
        /// </summary>
        bool SavePatClinicDoctors(PatClinican patClinican);

        /// <summary>
        /// 患者本次住院的三级检诊（CHIEF_DOC_ID、PAT_IN_CHARGE_DOC_ID、IN_HOS_DOC_ID、MANAGE_BED_NURSE_ID …）
        /// </summary>
        DataSet SelectPatClinicInfoList(decimal patInHosId, decimal inPatId);

        bool InsertPatClinicInfoLog(PatClinicInfoLog log);
    }
}

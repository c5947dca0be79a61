/*
 * Reads and saves a patient's three-level review record for one hospital stay, and lists that
 * stay's review rows as a DataSet. Each call gets the patient clinician DAL through
 * GetDALInstance, using the transfer and session passed to the constructor.
 */
using System.Data;
using ZYHISDAL.In;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm.Wards
{
    /// <summary>
    /// 三级检诊（患者其他诊断）
    /// </summary>
    public class PatClinicBL : AbstractBLL
    {
        public PatClinicBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 患者本次住院的三级检诊，没有时为空的一条
        /// </summary>
        public PatClinican GetPatClinicanByPatInHosIdAndInPatId(decimal patInHosId, decimal inPatId)
        {
            // The fallback record is not saved here. It carries only the two ids, so a caller can
            // fill it in and pass it to the save method.
            return GetDALInstance<IPatClinicanDAL>().SelectPatClinican(patInHosId, inPatId)
                ?? new PatClinican { PatInHosId = patInHosId, InPatId = inPatId };
        }

        /// <summary>
        /// 保存患者的其他诊断
        /// </summary>
        public bool ModifyPatClinicanDiagnoseInfo(PatClinican patClinican, decimal patInHosId)
        {
            // The stay id argument overwrites whatever stay id the record already carried, so the
            // save always goes to this stay.
            patClinican.PatInHosId = patInHosId;
            return GetDALInstance<IPatClinicanDAL>().SavePatClinican(patClinican);
        }

        /// <summary>
        /// 患者本次住院的三级检诊（经治医师）
        /// </summary>
        public DataSet GetPatClinicInfoListByHosIdAndPatId(decimal patInHosId, decimal inPatId)
        {
            return GetDALInstance<IPatClinicanDAL>().SelectPatClinicInfoList(patInHosId, inPatId);
        }
    }
}

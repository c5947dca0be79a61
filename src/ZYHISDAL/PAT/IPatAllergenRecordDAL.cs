using System.Data;

namespace ZYHISDAL.PAT
{
    /// <summary>
    /// 患者过敏记录
    /// </summary>
    public interface IPatAllergenRecordDAL
    {
        /// <summary>
        /// 住院患者或门诊患者（为 -1 的一方不作条件）的全部过敏记录
        /// </summary>
        DataSet SelectAllPatAllergenRecordByPatId(decimal inPatId, decimal outPatId);
    }
}

using System;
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

        /// <summary>
        /// 门诊患者或住院患者（为 -1 时不作条件）最近录入的一条有效过敏记录，带过敏原、反应、录入科室与录入人
        /// </summary>
        DataSet SelectLastPatAllergenRecordByPatId(decimal outPatId, decimal inPatId);

        /// <summary>
        /// 患者已录的某过敏原的有效记录ID，没有时为 -1
        /// </summary>
        decimal SelectPatAllergenRecordId(int patType, decimal patId, decimal allergenId);

        /// <summary>
        /// 写入过敏记录，过敏原、反应名称为空时取字典名称；返回新记录ID
        /// </summary>
        decimal InsertPatAllergenRecord(int patType, decimal patId, decimal patInHosId, decimal registerId, decimal allergenId, string allergenName,
            decimal allergenReactionId, string allergenReactionName, string memo, string deptId, string operatorId, DateTime createTime);

        /// <summary>
        /// 修改过敏记录的过敏原、反应、备注与录入信息
        /// </summary>
        bool UpdatePatAllergenRecord(decimal recordId, decimal registerId, decimal allergenId, string allergenName, decimal allergenReactionId,
            string allergenReactionName, string memo, string deptId, string operatorId, DateTime createTime);

        /// <summary>
        /// 作废过敏记录
        /// </summary>
        bool InvalidPatAllergenRecord(decimal recordId);
    }
}

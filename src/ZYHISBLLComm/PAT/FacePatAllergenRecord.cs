/*
 * Reads and maintains patient allergy records. When no HISDataObj is present, the time comes from
 * the database clock and the department and operator are left null. The save method decides
 * between updating and inserting from the record ID or an existing record for the same allergen.
 */
using System;
using System.Data;
using ZYHISDAL.PAT;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm.PAT
{
    /// <summary>
    /// 患者过敏史公共业务
    /// </summary>
    public class FacePatAllergenRecord : AbstractBLL
    {
        public FacePatAllergenRecord(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 门诊患者（或其住院患者ID，-1 为没有住院）最近录入的一条过敏史
        /// </summary>
        public DataSet SelectLastPatAllergenRecordByPatId(decimal outPatId, decimal inPatId)
        {
            return GetDALInstance<IPatAllergenRecordDAL>().SelectLastPatAllergenRecordByPatId(outPatId, inPatId);
        }

        /// <summary>
        /// 保存过敏史：给了记录ID的修改该记录；否则患者已录同一过敏原的修改那条记录，没有才新增。
        /// patType 1 门诊（patId 为门诊病人ID）2 住院（patId 为住院病人ID）；过敏原、反应名称为空时取字典名称
        /// </summary>
        public bool SavePatAllergenReocrd(decimal patAllergenRecordId, int patType, decimal patId, decimal registerId, decimal allergenId,
            decimal allergenReactionId, string allergenMemo, string allergenName, string allergenReactionName, decimal patInHosId)
        {
            IPatAllergenRecordDAL dal = GetDALInstance<IPatAllergenRecordDAL>();
            // With hisDataObj null, the timestamp is the database time, and the department and
            // operator are written as null.
            DateTime now = hisDataObj == null ? DataBaseInfo.GetDataBaseNow() : hisDataObj.DateTimeNow;
            string deptId = hisDataObj == null ? null : hisDataObj.DeptId;
            string operatorId = hisDataObj == null ? null : hisDataObj.UserSysId;
            // An explicit record ID wins. Without one, the patient's existing record for the same
            // allergen, of the same patType, is looked up. For example, allergen 12 already
            // recorded for the patient is updated rather than added again.
            decimal recordId = patAllergenRecordId > 0 ? patAllergenRecordId : dal.SelectPatAllergenRecordId(patType, patId, allergenId);
            if (recordId > 0)
            {
                // An update leaves patType, patId and patInHosId as stored and rewrites only the
                // allergen, reaction, memo, register and operator fields.
                return dal.UpdatePatAllergenRecord(recordId, registerId, allergenId, allergenName, allergenReactionId, allergenReactionName,
                    allergenMemo, deptId, operatorId, now);
            }
            // An insert counts as successful when the data layer returns a value above zero.
            return dal.InsertPatAllergenRecord(patType, patId, patInHosId, registerId, allergenId, allergenName, allergenReactionId,
                allergenReactionName, allergenMemo, deptId, operatorId, now) > 0;
        }

        /// <summary>
        /// 作废过敏记录；记录不存在或已作废时为 false
        /// </summary>
        public bool DeletePatAllergenRecord(decimal allergenRecordId)
        {
            return GetDALInstance<IPatAllergenRecordDAL>().InvalidPatAllergenRecord(allergenRecordId);
        }
    }
}

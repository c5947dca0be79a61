/*
 * Holds one link between a main patient and a related patient, with the relation stored as an int
 * whose named codes are in RELATION_TYPE.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 门诊患者关系（亲情用户，表 OUT_PAT_RELATION）
    /// </summary>
    public class OutPatRelation
    {
        /// <summary>
        /// 关系类型
        /// </summary>
        public enum RELATION_TYPE
        {
            /// <summary>
            /// Only the value 1 is named, so a RelationType left at 0 matches no member.
            /// </summary>
            夫妻 = 1
        }

        public decimal AutoId { get; set; }

        /// <summary>
        /// 主患者ID
        /// </summary>
        public decimal MainOutPatId { get; set; }

        /// <summary>
        /// 关联患者ID
        /// </summary>
        public string AuxiliaryInfoId { get; set; }

        public int RelationType { get; set; }

        public string RelationMemo { get; set; }

        public string CreateOperatorId { get; set; }

        public DateTime CreateTime { get; set; }
    }
}

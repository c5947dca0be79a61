using System.Collections.Generic;

namespace ZYHISBLLDRUG
{
    /// <summary>
    /// 住院发药请求的查询条件；字符串条件为空时不作条件
    /// </summary>
    public class ParamDispenseQuery
    {
        public ParamDispenseQuery()
        {
            InPatIds = new List<decimal>();
        }

        /// <summary>
        /// 病人住院流水号列表
        /// </summary>
        public IList<decimal> InPatIds { get; set; }

        /// <summary>
        /// 医嘱大类，小于 0 为全部
        /// </summary>
        public int OrderType { get; set; }

        /// <summary>
        /// 发药药房类型列表，空为全部
        /// </summary>
        public decimal[] DispenseTypeIds { get; set; }

        public string PharmacyId { get; set; }

        /// <summary>
        /// 是否只发所选申请单（ReqMainId）
        /// </summary>
        public bool IsDetail { get; set; }

        /// <summary>
        /// 所选申请单（逗号相隔）
        /// </summary>
        public string ReqMainId { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }

        /// <summary>
        /// 是否为单病人发药
        /// </summary>
        public bool isSingle { get; set; }

        public decimal InPatId { get; set; }

        /// <summary>
        /// 单病人发药的病人类型标志
        /// </summary>
        public string flagSingleCard { get; set; }

        /// <summary>
        /// 开立护士所在科室
        /// </summary>
        public string NurseDeptId { get; set; }

        public string WardId { get; set; }

        public string ClinicDeptId { get; set; }

        /// <summary>
        /// 药物性质
        /// </summary>
        public string DrugProduceId { get; set; }

        /// <summary>
        /// 药品用药方式，0 为全部
        /// </summary>
        public string TakenType { get; set; }
    }
}

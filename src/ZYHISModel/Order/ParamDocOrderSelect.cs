using ZYUtilTools;

namespace ZYHISModel.Order
{
    /// <summary>
    /// 医生选择医嘱项目的查询条件
    /// </summary>
    public class ParamDocOrderSelect
    {
        /// <summary>
        /// 输入码，以 % 开头时按包含查询
        /// </summary>
        public string InputCode { get; set; }

        /// <summary>
        /// 选项目模块：1 医生站 2 门诊选项目界面
        /// </summary>
        public int SelectOrderModule { get; set; }

        /// <summary>
        /// 费别
        /// </summary>
        public int ChargeClassId { get; set; }

        public string Source { get; set; }

        public OrderPropertyEnum OrderProperty { get; set; }

        public string DeptId { get; set; }

        public bool IsXy { get; set; }

        public int SortNoPharmacySource { get; set; }

        /// <summary>
        /// 收费类型，-1 不限
        /// </summary>
        public int ChargeTypeOrOrderClass { get; set; }

        public string OrderVsDeptOrderIdStr { get; set; }

        /// <summary>
        /// 取药药房ID串，-1 不取药品
        /// </summary>
        public string PharmacyIdStr { get; set; }

        /// <summary>
        /// 收费类型范围，EndChargeType 不大于 0 时不限
        /// </summary>
        public int BeginChargeType { get; set; }

        public int EndChargeType { get; set; }

        public int RecipeId { get; set; }

        /// <summary>
        /// 是否只取本院区的项目
        /// </summary>
        public bool IsOpenGroupHospital { get; set; }

        /// <summary>
        /// 医嘱提取方式，-1 全部药品
        /// </summary>
        public string OrderRetrievalMethod { get; set; }

        /// <summary>
        /// 患者性别，项目限制性别时只取相符的
        /// </summary>
        public int patSexId { get; set; }

        /// <summary>
        /// 是否提示库存不足
        /// </summary>
        public bool IsPromptDrugStockLess { get; set; }
    }
}

namespace ZYHISModel.Order
{
    /// <summary>
    /// 项目在某联网病人类别下的医保信息
    /// </summary>
    public class OrderNetWorkingItemInfo
    {
        /// <summary>
        /// 类别说明（甲类、乙类 …）
        /// </summary>
        public string TypeMemo { get; set; }

        /// <summary>
        /// 自负比例，未设置为 ""
        /// </summary>
        public string SelfBurdenRatio { get; set; }

        /// <summary>
        /// 医保限制条件
        /// </summary>
        public string Memo { get; set; }
    }
}

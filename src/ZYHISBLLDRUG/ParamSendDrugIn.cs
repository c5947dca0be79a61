namespace ZYHISBLLDRUG
{
    /// <summary>
    /// 按条件（多病人）发药的参数
    /// </summary>
    public class ParamSendDrugIn
    {
        public ParamDispenseQuery SendQuery { get; set; }

        /// <summary>
        /// 发药人
        /// </summary>
        public string SenderId { get; set; }

        /// <summary>
        /// 核对人
        /// </summary>
        public string RrgulatorId { get; set; }
    }
}

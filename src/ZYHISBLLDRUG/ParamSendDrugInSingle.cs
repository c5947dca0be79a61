using System.Collections.Generic;

namespace ZYHISBLLDRUG
{
    /// <summary>
    /// 按请求发药（单病人、病区药柜）的参数
    /// </summary>
    public class ParamSendDrugInSingle
    {
        /// <summary>
        /// 发药人
        /// </summary>
        public string SenderId { get; set; }

        public string PharmacyId { get; set; }

        /// <summary>
        /// 要发的发药请求
        /// </summary>
        public IList<decimal> ReqIdList { get; set; }

        /// <summary>
        /// 核对人
        /// </summary>
        public string RrgulatorId { get; set; }
    }
}

using System;

namespace ZYHISModel
{
    /// <summary>
    /// 门诊退费（重开发票、退号）的结果：失败时 ex 为原因
    /// </summary>
    public class ResultOutRefund
    {
        public bool IsSucess { get; set; }

        /// <summary>
        /// 要打印的新发票ID（逗号分隔）
        /// </summary>
        public string PrintInvoiceIdList { get; set; }

        public Exception ex { get; set; }
    }
}

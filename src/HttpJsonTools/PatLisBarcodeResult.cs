using System.Collections.Generic;

namespace HttpJsonTools
{
    /// <summary>
    /// LIS 对患者检验条码的检查结果：IsSuccess 为 "true" 时没有未上机的检验项目，否则 Msg 为这些项目
    /// </summary>
    public class PatLisBarcodeResult
    {
        public string IsSuccess { get; set; }
        public List<OrderList> Msg { get; set; }
    }
}

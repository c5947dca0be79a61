namespace HttpJsonTools
{
    /// <summary>
    /// LIS 检查结果中的一个检验项目
    /// </summary>
    public class OrderList
    {
        public string CHARGE_NAME { get; set; }
    }
}

namespace ZYHISModel
{
    /// <summary>
    /// 门诊临时收费
    /// </summary>
    public class OutOrderChargeTmp
    {
    }
}

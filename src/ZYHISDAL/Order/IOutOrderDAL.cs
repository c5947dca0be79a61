namespace ZYHISDAL.Order
{
    /// <summary>
    /// 门诊医嘱明细（表 OUT_ORDERS）
    /// </summary>
    public interface IOutOrderDAL
    {
    }
}

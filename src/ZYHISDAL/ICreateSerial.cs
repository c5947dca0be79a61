namespace ZYHISDAL
{
    /// <summary>
    /// 序列号：按序列名（OUT_PAT_ID、USER_SYS_ID …）取新的唯一值
    /// </summary>
    public interface ICreateSerial
    {
        /// <summary>
        /// 取一个新序列值
        /// </summary>
        decimal GetNewSerial(string serialName);

        /// <summary>
        /// 一次取 n 个连续的新序列值
        /// </summary>
        decimal[] GetNBewSerials(string serialName, int n);
    }
}

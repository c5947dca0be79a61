namespace ZYHISModel
{
    /// <summary>
    /// 患者账户
    /// </summary>
    public class PatAccount
    {
    }
}

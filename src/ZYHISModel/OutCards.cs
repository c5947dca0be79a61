namespace ZYHISModel
{
    /// <summary>
    /// 门诊卡
    /// </summary>
    public class OutCards
    {
    }
}

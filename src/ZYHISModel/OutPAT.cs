namespace ZYHISModel
{
    /// <summary>
    /// 门诊患者
    /// </summary>
    public class OutPAT
    {
    }
}

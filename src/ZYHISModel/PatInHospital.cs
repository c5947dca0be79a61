namespace ZYHISModel
{
    /// <summary>
    /// 住院患者
    /// </summary>
    public class PatInHospital
    {
    }
}

namespace ZYHISModel
{
    /// <summary>
    /// 中药处方的膏方附加项
    /// </summary>
    public class OutPrescriptionOintmentSide
    {
    }
}

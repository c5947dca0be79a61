/*
 * Separates nurse billing for ward inpatients (1) from billing for outpatients (2).
 */
namespace ZYHISBLLComm
{
    /// <summary>
    /// 护士计费的对象：病区（住院）或门诊
    /// </summary>
    public enum NurseChargeType
    {
        WARD = 1,
        OUT = 2
    }
}

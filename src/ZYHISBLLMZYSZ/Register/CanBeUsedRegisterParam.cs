/*
 * Holds only auto-properties and no logic; the keys come in mixed types (string department and
 * doctor, decimal card and patient, int charge class), so callers must convert to match.
 */
namespace ZYHISBLLMZYSZ.Register
{
    /// <summary>
    /// 判断挂号记录能否使用的参数；errorMes 为不能使用的原因
    /// </summary>
    public class CanBeUsedRegisterParam
    {
        public string deptId { get; set; }

        public string docId { get; set; }

        public decimal cardId { get; set; }

        public decimal patId { get; set; }

        public int chargeClassId { get; set; }

        public string cardNo { get; set; }

        public string errorMes { get; set; }
    }
}

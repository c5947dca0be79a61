/*
 * Holds one identity entry, keyed by patient and card ids, that pairs an identity code with its
 * name and number.
 */
namespace ZYHISModel
{
    /// <summary>
    /// 门诊患者身份标示（表 OUT_PATS_IDENTITY）
    /// </summary>
    public class OutPatsIdentity
    {
        public decimal OutPatId { get; set; }

        public decimal OutCardId { get; set; }

        public int IdentityId { get; set; }

        public string IdentityName { get; set; }

        public string IdentityNo { get; set; }
    }
}

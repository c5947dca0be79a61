/*
 * Holds one extra item for an herbal prescription: its id, a note, the linked order-dictionary id
 * and a price.
 */
namespace ZYHISModel
{
    /// <summary>
    /// 中药处方的膏方附加项
    /// </summary>
    public class OutPrescriptionOintmentSide
    {
        public decimal OintmentSideId { get; set; }

        public string OintmentSideMemo { get; set; }

        /// <summary>
        /// 外敷项目（医嘱字典ID）
        /// </summary>
        public decimal OrderDictId { get; set; }

        public decimal Price { get; set; }
    }
}

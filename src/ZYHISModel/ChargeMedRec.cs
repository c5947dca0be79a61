/*
 * Describes one medical-record item that a charge price item refers to through MedRecItemId,
 * carrying codes, invalid flag, order and type.
 */
namespace ZYHISModel
{
    /// <summary>
    /// 计价的病案项目（表 MED_REC_ITEM）
    /// </summary>
    public class ChargeMedRec
    {
        public string MedRecItemId { get; set; }

        public string MedRecName { get; set; }

        public string MedRecItemCode { get; set; }

        public string InputCode { get; set; }

        public string FullCode { get; set; }

        public bool IsInvalid { get; set; }

        public int OrderNo { get; set; }

        public int ItemType { get; set; }
    }
}

/*
 * Carries one billed outpatient fee item, with its patient, order, item, price, quantity and
 * department fields, and turns it into the input of a discount calculation. The object is filled
 * by its properties first, and GetPreferentialSingleItemModel is called afterwards.
 */
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 门诊收费项目采集：开单的收费项目信息，给出求优惠的入参
    /// </summary>
    public class OutCollectFeeItemBL : AbstractBLL
    {
        public OutCollectFeeItemBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        public decimal AutoId { get; set; }

        public decimal PatId { get; set; }

        public decimal OrderId { get; set; }

        /// <summary>
        /// 计价项目（或药品）ID
        /// </summary>
        public decimal ItemId { get; set; }

        public string ItemName { get; set; }

        /// <summary>
        /// 是否药品
        /// </summary>
        public bool isMed { get; set; }

        public decimal Price { get; set; }

        public decimal Quantity { get; set; }

        public int ChargeClassId { get; set; }

        public int PatTypeId { get; set; }

        public string BillingDeptId { get; set; }

        public string ExeDepId { get; set; }

        public string DocSysId { get; set; }

        public string OperatorId { get; set; }

        public string PrescribeId { get; set; }

        public int WorkstationId { get; set; }

        /// <summary>
        /// 求优惠的入参
        /// </summary>
        public PreferentialSingleItemModel GetPreferentialSingleItemModel()
        {
            // Only ItemId, Price, Quantity and PatTypeId are copied. The order, department,
            // operator and charge-class fields do not reach the discount input, and neither does
            // the drug flag.
            PreferentialSingleItemModel item = new PreferentialSingleItemModel();
            item.ItemId = ItemId;
            item.Price = Price;
            item.Quantity = Quantity;
            item.PatTypeId = PatTypeId;
            return item;
        }
    }
}

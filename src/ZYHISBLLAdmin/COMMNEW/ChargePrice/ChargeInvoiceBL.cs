/*
 * Reads and adds invoice items in table INVOICE_ITEM. The table and its name column INVOICE_NAME
 * are passed to the shared charge item DAL on the transfer given to the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using ZYHISBLLComm;
using ZYHISDAL.Charge;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLAdmin.COMMNEW.ChargePrice
{
    /// <summary>
    /// 计价的发票项目（表 INVOICE_ITEM）
    /// </summary>
    public class ChargeInvoiceBL : AbstractBLL
    {
        public ChargeInvoiceBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 名称为 quotedNames（各带单引号）之一的发票项目
        /// </summary>
        public List<ChargeInvoice> GetChargeInvoiceByNames(IEnumerable<string> quotedNames)
        {
            // Each quoted name loses all its outer single quotes, e.g. "'Exam'" becomes Exam.
            // Inner quotes are left as they are.
            return GetDALInstance<IChargeItemsDAL>().SelectChargeItemsByNames<ChargeInvoice>("INVOICE_ITEM", "INVOICE_NAME", quotedNames.Select(n => n.Trim('\'')).ToList()).ToList();
        }

        public bool InsertChargeInvoice(ChargeInvoice item)
        {
            return GetDALInstance<IChargeItemsDAL>().InsertChargeItem("INVOICE_ITEM", item);
        }
    }
}

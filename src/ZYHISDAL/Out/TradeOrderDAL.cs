/*
 * Records payment trades in TRADE_ORDER and ties them to charges. OUT_CHARGE_CURE detail rows
 * carry the TRADE_ID, and through them the OUT_CHARGE_MAIN invoices are listed, moved between
 * statuses, settled, and have their details flagged as executed. Status updates only touch
 * invoices that are in the expected status.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZYHISModel.OUT;
using ZYUtilTools;

namespace ZYHISDAL.Out
{
    public class TradeOrderDAL : AbstractDAL, ITradeOrderDAL
    {
        public TradeOrderDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public bool InsertTradeOrder(TradeOrder model)
        {
            // CREATE_TIME is always the local DateTime.Now, never a value from the model.
            return Insert("TRADE_ORDER", model, "CREATE_TIME", System.DateTime.Now) > 0;
        }

        public bool UpdateTradeIdForInvoiceDetailId(decimal invoiceDetailId, decimal tradeId)
        {
            return Execute("UPDATE OUT_CHARGE_CURE SET TRADE_ID = @p1 WHERE INVOICE_DETAIL_ID = @p0", invoiceDetailId, tradeId) > 0;
        }

        public TradeOrder SelectTradeOrder(decimal tradeId)
        {
            return First<TradeOrder>(Query("SELECT * FROM TRADE_ORDER WHERE TRADE_ID = @p0", tradeId));
        }

        public bool UpdateTradeOrder(TradeOrder model)
        {
            return Update("TRADE_ORDER", model, "TRADE_ID");
        }

        public IList<decimal> SelectInvoiceIdsByTradeId(decimal tradeId)
        {
            // Returns each invoice of the trade once, in ascending order.
            return Query("SELECT DISTINCT INVOICE_ID FROM OUT_CHARGE_CURE WHERE TRADE_ID = @p0 ORDER BY INVOICE_ID", tradeId).Tables[0].Rows
                .Cast<DataRow>().Select(r => Convert.ToDecimal(r[0])).ToList();
        }

        public bool UpdateInvoiceStatusByTradeId(decimal tradeId, int fromStatus, int toStatus)
        {
            // Only this trade's invoices whose status equals fromStatus change; returns true if
            // any did.
            return Execute("UPDATE OUT_CHARGE_MAIN SET INVOICE_STATUS = @p2 WHERE INVOICE_STATUS = @p1"
                + " AND INVOICE_ID IN (SELECT INVOICE_ID FROM OUT_CHARGE_CURE WHERE TRADE_ID = @p0)", tradeId, fromStatus, toStatus) > 0;
        }

        public bool SettleInvoice(decimal invoiceId, DateTime settleTime, string networkBillNo)
        {
            // Acts only on an invoice in status 2, setting status 0 and writing settleTime to both
            // CHARGE_TIME and SETTLE_TIME, so a repeat call returns false.
            return Execute("UPDATE OUT_CHARGE_MAIN SET INVOICE_STATUS = 0, CHARGE_TIME = @p1, SETTLE_TIME = @p1, NETWORK_BILL_NO = @p2"
                + " WHERE INVOICE_ID = @p0 AND INVOICE_STATUS = 2", invoiceId, settleTime, networkBillNo) > 0;
        }

        public bool UpdateFlagExecByTradeId(decimal tradeId)
        {
            return Execute("UPDATE OUT_CHARGE_CURE SET FLAG_EXEC = 1 WHERE TRADE_ID = @p0", tradeId) > 0;
        }
    }
}

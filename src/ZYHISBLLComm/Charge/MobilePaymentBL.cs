/*
 * Records third-party mobile payments in the HIS database and drives the platform through
 * WebServiceForNetPay. Payment and refund follow the same order. First the request is validated.
 * Next, a HIS trade number is taken or created with CreateTradeNoHIS. Then a status-4 record is
 * built by CreateInitMobilePaymentRecord and inserted before the platform is called. Finally,
 * Finish updates that same record object to 1 or 7 from the platform's answer. Cancelling touches
 * the local record only after the platform confirms. Hospital, operator and current time all come
 * from the shared hisDataObj context.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ZYHISDAL.Out;
using ZYHISModel;

namespace ZYHISBLLComm.Charge
{
    /// <summary>
    /// 移动（第三方）支付交易记录
    /// </summary>
    public class MobilePaymentBL : AbstractBLL
    {
        /// <summary>
        /// The only constructor, so this class never receives an ITransfer.
        /// </summary>
        public MobilePaymentBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 院内交易号已成功的交易
        /// </summary>
        public DataSet SelectMobBalanceByHiSTrade(string tradeNoHis)
        {
            return GetDALInstance<IMobilePaymentRecordDAL>().SelectSucceededByTradeNoHis(tradeNoHis);
        }

        /// <summary>
        /// 写入交易记录，回填并返回其ID
        /// </summary>
        public decimal InsertMobilePaymentRecord(MobilePaymentRecord record)
        {
            // Writing the new ID back onto the record lets the same object carry it into the later
            // update in Finish.
            record.MobPaymentId = GetDALInstance<IMobilePaymentRecordDAL>().InsertMobilePaymentRecord(record);
            return record.MobPaymentId;
        }

        public bool UpdateMobilePaymentRecord(MobilePaymentRecord record)
        {
            return GetDALInstance<IMobilePaymentRecordDAL>().UpdateMobilePaymentRecord(record);
        }

        /// <summary>
        /// 记下交易对应的单据：单据ID → 单据类型（1 发票 2 预交金）
        /// </summary>
        public bool InsertNetPaymentVsInvoice(decimal mobPaymentId, Dictionary<decimal, int> invoices)
        {
            // One insert per dictionary entry. The result is true whenever the loop completes, so
            // an empty dictionary writes nothing and still returns true.
            IMobilePaymentRecordDAL dal = GetDALInstance<IMobilePaymentRecordDAL>();
            foreach (KeyValuePair<decimal, int> invoice in invoices)
            {
                dal.InsertNetPaymentVsInvoice(mobPaymentId, invoice.Key, invoice.Value);
            }
            return true;
        }

        /// <summary>
        /// 前置机付款码收款：院内交易号为空时新取；先记交易中（4）的交易，平台扣款成功记为成功（1）并记平台流水号、付款人与交易时间，否则记为失败（7）。
        /// 付款码为空或金额不大于 0 时抛出
        /// </summary>
        public MobilePaymentResponse MobilePayment(MobilePaymentRequest req)
        {
            // Checked before anything is written, so a rejected request leaves no record.
            if (string.IsNullOrEmpty(req.AuthCode) || req.TotalFee <= 0)
            {
                throw new Exception("付款码为空或金额不大于 0");
            }
            // A caller-supplied number is kept. Otherwise a new one is made with prefix "X" and
            // the operator ID as text.
            if (string.IsNullOrEmpty(req.TradeNoHIS))
            {
                req.TradeNoHIS = CreateTradeNoHIS("X", req.OperatorId.ToString("G0"));
            }
            decimal patId;
            // Patient type is 1 and usage is -1. An OutPatId that is null or not a number (for
            // example "abc") is stored as patient -1.
            MobilePaymentRecord record = CreateInitMobilePaymentRecord(req.AuthCode, req.TotalFee, 1, decimal.TryParse(req.OutPatId, out patId) ? patId : -1,
                req.PayTypeCode, req.TradeNoHIS, -1);
            // The record's operator is overwritten with the request's operator rather than the
            // context user.
            record.OperatorId = req.OperatorId.ToString("G0");
            // Inserted as in progress (4) before the platform call, so an interrupted call still
            // leaves a record.
            InsertMobilePaymentRecord(record);
            MobilePaymentResponse rsp = new WebServiceForNetPay(hisDataObj).MobilePay(req);
            // Returns the HIS trade number to the caller, which matters when it was generated
            // above.
            rsp.TradeNoHIS = req.TradeNoHIS;
            // Only Status 1 counts as success; both 0 and 999 end as failure (7).
            Finish(record, rsp.Status == 1, rsp.TransactionId, rsp.OpenID, rsp.TradeTime);
            return rsp;
        }

        /// <summary>
        /// 退款：原交易须是已付款的收款（成功，或已付款而 HIS 未结算的异常交易），退款金额大于 0 且不超过未退的部分；退款单号为空时新取。
        /// 先记交易中（4）的退款记录（TRADE_TYPE 2，指向原交易），平台退款成功记为成功（1）并记平台退款号，否则记为失败（7）。平台的应答原文放在 req.ResponseStr
        /// </summary>
        public MobileRefundResponse MobileRefund(MobileRefundRequest req)
        {
            IMobilePaymentRecordDAL dal = GetDALInstance<IMobilePaymentRecordDAL>();
            // A null trade number is looked up as "", which finds nothing and takes the exception
            // path.
            MobilePaymentRecord paid = dal.SelectMobilePaymentRecord(req.TradeNoHIS ?? "");
            // Rejects unknown trades, refund records (TradeType other than 1), and statuses other
            // than 1 and 5.
            if (paid == null || paid.TradeType != 1 || (paid.TradeStatus != 1 && paid.TradeStatus != 5))
            {
                throw new Exception("交易" + req.TradeNoHIS + "不存在或未付款");
            }
            // What is left to refund is the original amount minus what has already been refunded.
            // For example, with 100 paid and 30 refunded, 70 remains: a request of 80 throws, and
            // a request of 70 goes through.
            decimal refundable = paid.TradeAmount - dal.SelectRefundedAmount(req.TradeNoHIS);
            if (req.RefundFee <= 0 || req.RefundFee > refundable)
            {
                throw new Exception("退款金额须大于 0 且不超过可退的 " + refundable.ToString("0.00"));
            }
            if (string.IsNullOrEmpty(req.RefundNo))
            {
                // Refund numbers use prefix "T" in the same format as payment numbers.
                req.RefundNo = CreateTradeNoHIS("T", req.OperatorId.ToString("G0"));
            }
            // Auth code, patient type, patient, pay type and usage are copied from the original
            // trade; the amount is the refund fee.
            MobilePaymentRecord record = CreateInitMobilePaymentRecord(paid.AuthCode, req.RefundFee, paid.PatType, paid.PatId, paid.PayType, req.RefundNo, paid.UsePayment);
            // The record is turned into a refund and linked to the original HIS trade number.
            record.TradeType = 2;
            record.RelationTradeNoHis = req.TradeNoHIS;
            record.OperatorId = req.OperatorId.ToString("G0");
            InsertMobilePaymentRecord(record);
            MobileRefundResponse rsp = new WebServiceForNetPay(hisDataObj).MobileRefund(req);
            // The platform's refund ID is stored as the transaction ID. OpenId is taken from the
            // original trade, and the time is the context's current time.
            Finish(record, rsp.Status == 1, rsp.RefundId, paid.OpenId, hisDataObj.DateTimeNow);
            return rsp;
        }

        /// <summary>
        /// 查平台上的交易（院内交易号）
        /// </summary>
        public MobilePaymentResponse MobilePaymentQuery(MobilePaymentRequest req)
        {
            // Only asks the platform; no local record is read or changed.
            MobilePaymentResponse rsp = new WebServiceForNetPay(hisDataObj).MobilePaymentQuery(req);
            rsp.TradeNoHIS = req.TradeNoHIS;
            return rsp;
        }

        /// <summary>
        /// 查平台上的退款（退款单号）
        /// </summary>
        public MobileRefundResponse QueryMobileRefund(MobileRefundRequest req)
        {
            return new WebServiceForNetPay(hisDataObj).QueryMobileRefund(req);
        }

        /// <summary>
        /// 撤销交易：平台撤销（已付的退回）成功时，院内的交易记录记为已撤销（6）。返回平台是否撤销成功
        /// </summary>
        public bool CancelMobilePayment(MobilePaymentRequest req)
        {
            // If the platform does not confirm, nothing local changes and false is returned.
            if (!new WebServiceForNetPay(hisDataObj).CancelMobilePayment(req))
            {
                return false;
            }
            // Missing local records are skipped, but the method still returns true because the
            // platform cancelled.
            MobilePaymentRecord record = GetDALInstance<IMobilePaymentRecordDAL>().SelectMobilePaymentRecord(req.TradeNoHIS ?? "");
            if (record != null)
            {
                record.TradeStatus = 6;
                UpdateMobilePaymentRecord(record);
            }
            return true;
        }

        /// <summary>
        /// 新的院内交易号：前缀、操作员、时间（到秒）与四位序号（序列 MOBILE_TRADE_NO）
        /// </summary>
        public string CreateTradeNoHIS(string prefix, string userSysId)
        {
            // The serial is cut to its last four digits and zero-padded. For example, serial
            // 123456 gives "3456" and serial 7 gives "0007". The suffix wraps every 10000 serials,
            // so a distinct number also relies on the operator and the time to the second.
            return prefix + userSysId + hisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss")
                + (GetDALInstance<ZYHISDAL.ICreateSerial>().GetNewSerial("MOBILE_TRADE_NO") % 10000).ToString("0000");
        }

        /// <summary>
        /// 某系统用途（10 支付宝 11 微信 …）的支付方式，没有时为 null
        /// </summary>
        public ZYHISModel.DICT.PayType SelectPayTypeBySysUsageId(int sysUsageId)
        {
            return GetDALInstance<ZYHISDAL.COMM.IPayTypeDAL>().SelectPayTypeBySysUsageId(sysUsageId);
        }

        /// <summary>
        /// 新的收款交易记录（交易中，4）：付款码、金额、患者类型（1 门诊）与患者、支付方式（1 支付宝 2 微信）、院内交易号、用途；
        /// 院区、操作员、时间取上下文
        /// </summary>
        public MobilePaymentRecord CreateInitMobilePaymentRecord(string authCode, decimal tradeAmount, int patType, decimal patId, int payType, string tradeNoHis,
            int usePayment)
        {
            // TradeType is always 1 here; MobileRefund sets 2 afterwards. Both callers replace
            // OperatorId with the request's operator. CreateTime and TradeTime both start as the
            // context time.
            return new MobilePaymentRecord
            {
                AuthCode = authCode, TradeAmount = tradeAmount, PatType = patType, PatId = patId, PayType = payType, TradeNoHis = tradeNoHis, UsePayment = usePayment,
                TradeType = 1, TradeStatus = 4, HospitalId = hisDataObj.HospitalId, OperatorId = hisDataObj.UserSysId, CreateTime = hisDataObj.DateTimeNow,
                TradeTime = hisDataObj.DateTimeNow
            };
        }

        /// <summary>
        /// 院内交易号的交易记录（最新的），没有时为 null
        /// </summary>
        public MobilePaymentRecord SelectMobilePaymentRecord(string tradeNoHis)
        {
            return GetDALInstance<IMobilePaymentRecordDAL>().SelectMobilePaymentRecord(tradeNoHis);
        }

        /// <summary>
        /// 平台答复后记下交易结果：成功（1）或失败（7）
        /// </summary>
        private void Finish(MobilePaymentRecord record, bool success, string transactionId, string openId, DateTime tradeTime)
        {
            // Any outcome other than success is recorded as 7.
            record.TradeStatus = success ? 1 : 7;
            record.TransactionId = transactionId;
            record.OpenId = openId;
            // A failed trade keeps the local current time instead of the time the platform sent.
            record.TradeTime = success ? tradeTime : hisDataObj.DateTimeNow;
            UpdateMobilePaymentRecord(record);
        }

        /// <summary>
        /// 交易对应的单据（INVOICE_ID、INVOICE_TYPE）
        /// </summary>
        public DataSet SelectNetPaymentVsInvoiceId(decimal mobPaymentId)
        {
            return GetDALInstance<IMobilePaymentRecordDAL>().SelectNetPaymentVsInvoice(mobPaymentId);
        }
    }
}

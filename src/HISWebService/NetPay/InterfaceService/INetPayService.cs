/*
 * WCF contract in which each payment operation takes one string inVal and returns a string, so
 * request and result formats live in that text.
 */
using System.ServiceModel;

namespace HISWebService.NetPay
{
    [ServiceContract]
    public interface INetPayService
    {
        [OperationContract]
        void DoWork();

        //1:手机银行支付接口普通方法
        //2:手机银行退款接口普通方法
        //3:手机银行支付状态查询
        //4:手机银行退款状态查询
        //5:手机银行支付冲正
        [OperationContract]
        string MobilePay(string inVal);

        [OperationContract]
        string MobileRefund(string inVal);

        [OperationContract]
        string MobilePaymentQuery(string inVal);

        [OperationContract]
        string QueryMobileRefund(string inVal);

        [OperationContract]
        string CancelMobilePayment(string inVal);

        /// <summary>
        /// Not among the five numbered operations listed above, but it has the same single-string
        /// shape.
        /// </summary>
        [OperationContract]
        string MobilePayCash(string inVal);
    }


}

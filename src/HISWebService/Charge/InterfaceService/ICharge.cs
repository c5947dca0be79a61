using System.Collections.Generic;
using System.ServiceModel;
using System.Collections;
using ZYHISModel;

namespace HISWebService.Charge
{
    /// <summary>
    /// AchieveCardPayFunction is the only operation with a collection parameter.
    /// IList&lt;OutOrderChargeTmp&gt; is published as an array in the WSDL, and OutOrderChargeTmp
    /// must be serializable by the contract's serializer for the call to work. A caller may send an
    /// empty or missing list, which reaches the method as empty or null. All other operations take
    /// a single inValue string. DeleteOutChargeTemp and DeleteOutChargeTemp_ByAutoId are distinct
    /// actions, so the caller selects the deletion key by the operation it calls.
    /// </summary>
    [ServiceContract]
    public interface ICharge
    {
        ///<summary>
        /// A sample service operation
        ///</summary>
        [OperationContract]
        void DoWork();

        /// <summary>
        /// 根据docorderid或outorderid获取收费明细信息
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        [OperationContract]
        string GetChargePriceByContent(string inValue);

        /// <summary>
        /// 增加门诊费用记录 用于执行医嘱生成门诊待发药信息
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        [OperationContract]
        string AddOutChargeTemp(string inValue);

        /// <summary>
        /// 提供给自助服务机的收费接口
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        [OperationContract]
        string AchieveCardPayFunction(decimal outPatId, decimal getAmount, IList<OutOrderChargeTmp> OutOrderChargeTmpList, int ChargeClassId);

        /// <summary>
        /// 作废费用记录(按outorderid删除)
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        [OperationContract]
        string DeleteOutChargeTemp(string inValue);

        /// <summary>
        /// 作废费用记录(按AutoId删除,因为略过AutoId作废医嘱会导致医嘱Id对应费用条目的用药量不一致)
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        [OperationContract]
        string DeleteOutChargeTemp_ByAutoId(string inValue);

        /// <summary>
        /// 获取MDT医嘱发票状态
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns>
        ///inInvoiceId发票ID
        /// invoiceStatus发票状态
        /// </returns>
        [OperationContract]
        string GetNewInvoiceStatus(string inValue);

        /// <summary>
        /// 申请退费请求
        /// </summary>
        /// <param name="autoIds">医嘱临时表AutoId(该条必填)</param>
        /// <param name="invoiceId">发票Id(该条必填)</param>
        /// <param name="mark">备注(该条必填)</param>
        /// <param name="userId">操作员Id(该条必填)</param>
        /// <returns></returns>
        [OperationContract]
        string RefundRequestForCharge(string inValue);

        /// <summary>
        /// 取消退费请求
        /// </summary>
        /// <param name="autoIds">医嘱临时表AutoId(该条必填)</param>
        /// <param name="mark">备注(该条必填)</param>
        /// <param name="isRefund">0:取消退费请求,1:心医保反向请求(该条必填)</param>
        /// <param name="userId">操作员Id(该条必填)</param>
        /// <returns></returns>
        [OperationContract]
        string CancelRefundRequest(string inValue);

        /// <summary>
        /// 异常撤销
        /// </summary>
        /// <param name="inValue">inAutoIdstr医嘱临时表AutoId</param>
        /// <param name="inValue">inMark备注</param>
        /// <param name="inValue">inUserId操作员Id(该条必填)</param>
        /// <returns></returns>
        [OperationContract]
        string AbnormalChange(string inValue);
    }
}

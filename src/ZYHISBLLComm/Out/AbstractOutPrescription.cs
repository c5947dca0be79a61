/*
 * Outpatient prescription workflow: subclasses implement adding and saving a prescription,
 * updating the registration, the pre-sign check and signing, while the base supplies paying a
 * registration fee from the patient's card account. ParamMainOrders feeds the add and save steps,
 * and signing reports the temporary charge IDs it moved through pharmacyOrderIds.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZYHISDAL.Out;
using ZYHISBLLComm.Order;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm.Out
{
    /// <summary>
    /// 门诊处方业务
    /// </summary>
    public abstract class AbstractOutPrescription : AbstractBLL
    {
        protected AbstractOutPrescription(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 卡支付挂号费：患者该次挂号的挂号费临时收费开成发票，从患者账户扣款；cardPaymentIDList 返回发票明细ID
        /// </summary>
        public void CardPayRegisterCharge(decimal patId, decimal registerId, out List<decimal> cardPaymentIDList)
        {
            // All of the patient's temporary charges are loaded and then filtered in memory to the
            // register-fee rows of this registration; with none left an empty list is passed on.
            List<OutOrderChargeTmp> charges = GetDALInstance<IOutOrderChargeTmpDAL>().SelectOutOrderChargeTmpsByPatId(patId)
                .Where(t => t.RegisterId == registerId && t.IsRegisterCharge).ToList();
            ZYHISModel.Charge.ParamCardPayResult result = new FaceOutPrepay(transfer, hisDataObj).CashTmpChargeToInvoiceForWebService(charges, patId, true);
            // The out list is assigned once the charge call returns, holding one invoice detail ID
            // per charge in the result, in its order.
            cardPaymentIDList = result.outChargeList.Select(c => c.InvoiceDetailId).ToList();
        }

        /// <summary>
        /// 签名前检查：有未签名的医嘱、其药品在执行科室的虚库存足够时 result[0] 为 "OK"，否则 result[1] 为原因
        /// </summary>
        public abstract void ProcessSpBeforeSign(decimal patId, string presCode, ref string[] result);

        /// <summary>
        /// 签名处方中未签名的医嘱，其明细转入临时收费（isSelfDeptItemDirectExe 时本科室执行的记为已执行），
        /// pharmacyOrderIds 返回转入的临时收费 AUTO_ID；没有可签名的医嘱时 errorMsg 为原因；药品库存不足时抛出异常
        /// </summary>
        public abstract bool PrescriptionSign(decimal patId, decimal registerId, string presCode, string prescriptionType, ref string errorMsg, string signSource,
            decimal docRegisterId, bool isSelfDeptItemDirectExe, ref List<decimal> pharmacyOrderIds, string isEmergency, string isPrint, bool isAutoSend);

        /// <summary>
        /// 医生在一次挂号下的接诊记录：DOC_REGISTER_ID
        /// </summary>
        public abstract DataSet SelectDocRegisterId(string docSysId, decimal registerId);

        /// <summary>
        /// 新开一张处方（处方头与诊断：Diagnose 第一项为主诊断），返回处方号（并记到 MainOrdersList 的各主医嘱上）
        /// </summary>
        public abstract string AddOutPrescriptionInfo(ParamMainOrders param);

        /// <summary>
        /// 保存处方：处方头、主医嘱（未给ID的取序列；组号未沿用时同一传入组号取同一新组号）、牙位、诊断、明细与挂号状态，返回处方号
        /// </summary>
        public abstract string SaveOutPrescription(ParamMainOrders param, string isCreateReqForm);

        /// <summary>
        /// 开处方后的挂号处理：挂号改为处方待签名（状态 1），记为患者当前的处方号
        /// </summary>
        public abstract void ProcessRegisterInfo(ParamMainOrders param, string presCode);

        /// <summary>
        /// 患者某处方中某签名状态（1 已签名）的主医嘱ID，-1 为不论状态的全部有效医嘱
        /// </summary>
        public abstract IList<decimal> GetMainOrderIdListForPrescriptionStatus(decimal patId, string presCode, int prescriptionStatus);
    }
}

/*
 * Coordinates outpatient prescriptions through IMainOrderDAL, OutPrescriptionBL and FaceMainOrder,
 * and turns their results into "" for success or an error message. Signing runs the pre-sign check
 * and goes on to PrescriptionSign only when the check reports "OK". Doctor cancellation stops the
 * prescription's main orders before marking the prescription invalid.
 */
using System.Collections.Generic;
using System.Linq;
using ZYHISBLLComm.Order;
using ZYHISBLLComm.Out;
using ZYHISDAL.Order;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 门诊处方公共业务
    /// </summary>
    public class FaceOutPrescription : AbstractBLL
    {
        public FaceOutPrescription(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public FaceOutPrescription(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 把处方诊断（主诊断在前）记到处方的各主医嘱
        /// </summary>
        public void ProcessDiagnose(ParamMainOrders param)
        {
            // No main orders means nothing to update, so the DAL is not called.
            if (param.MainOrdersList.Count == 0)
            {
                return;
            }
            string ids = StringHelper.GetStrJoinFromList(param.MainOrdersList.Select(m => m.MainOrderId), ",");
            // Diagnose values are joined with commas in the order the dictionary enumerates them,
            // and the same string is written to every listed main order.
            GetDALInstance<IMainOrderDAL>().UpdateDiagnoseNames(ids, string.Join(",", param.Diagnose.Values));
        }

        /// <summary>
        /// 修改处方（'处方号',…）的诊断
        /// </summary>
        public bool ModifyOutPrescriptionInfoDiagnosis(string quotedPresCodes, OutPrescriptionInfo info)
        {
            return GetDALInstance<IMainOrderDAL>().UpdatePrescriptionDiagnosis(quotedPresCodes, info);
        }

        /// <summary>
        /// 保存处方，返回处方号
        /// </summary>
        public string SaveOutPrescription(ParamMainOrders param)
        {
            return new OutPrescriptionBL(transfer, hisDataObj).SaveOutPrescription(param, "1");
        }

        /// <summary>
        /// 签名前检查，可签名时为 ""，否则为原因
        /// </summary>
        public string ProcessSpBeforeSign(decimal patId, string presCode, ref string[] result)
        {
            new OutPrescriptionBL(transfer, hisDataObj).ProcessSpBeforeSign(patId, presCode, ref result);
            // result must have at least two slots. The method returns "" when slot 0 is "OK" and
            // otherwise the message in slot 1.
            return result[0] == "OK" ? "" : result[1];
        }

        /// <summary>
        /// 签名前检查后签名处方，成功时为 ""，否则为原因
        /// </summary>
        public string PrescriptionSign(decimal patId, decimal registerId, string presCode, string prescriptionType, ref string errorMsg, string signSource,
            decimal docRegisterId, ref List<decimal> chargeTmpIds, string isEmergency, string isPrint, bool isAutoSend)
        {
            OutPrescriptionBL bl = new OutPrescriptionBL(transfer, hisDataObj);
            // Sized for the status and message pair that ProcessSpBeforeSign fills.
            string[] result = new string[2];
            bl.ProcessSpBeforeSign(patId, presCode, ref result);
            if (result[0] != "OK")
            {
                return result[1];
            }
            // On failure the caller gets errorMsg as filled by the signing call.
            return bl.PrescriptionSign(patId, registerId, presCode, prescriptionType, ref errorMsg, signSource, docRegisterId, false, ref chargeTmpIds,
                isEmergency, isPrint, isAutoSend) ? "" : errorMsg;
        }

        /// <summary>
        /// 医生取消处方：作废其全部医嘱与处方，成功时为 ""，否则为原因
        /// </summary>
        public string PrescriptionStopByDoc(decimal patId, string presCode)
        {
            IMainOrderDAL dal = GetDALInstance<IMainOrderDAL>();
            IList<decimal> ids = dal.SelectMainOrderIdListByPresCode(patId, presCode);
            if (ids.Count == 0)
            {
                return "处方[" + presCode + "]没有可取消的医嘱";
            }
            string errorMsg = "";
            // Main orders are stopped first. If that fails, the prescription is left as it is and
            // the stop error is returned.
            if (!new FaceMainOrder(transfer, hisDataObj).MainOrderStopByDoc(patId, ids, ref errorMsg))
            {
                return errorMsg;
            }
            // The result of invalidating is not checked, so "" is returned once the orders have
            // stopped.
            dal.InvalidPrescription(presCode);
            return "";
        }

        /// <summary>
        /// 回更处方状态，成功时为 ""，否则为原因
        /// </summary>
        public string UpdateOutPresInfoStatus(string presCode, int newStatus)
        {
            return GetDALInstance<IMainOrderDAL>().UpdatePrescriptionStatus(presCode, newStatus) ? "" : "处方[" + presCode + "]不存在";
        }
    

        /// <summary>
        /// 要复制的处方：患者一张处方的主医嘱（连同处方信息，见 IMainOrderDAL.SelectMainOrdersForCopy）；处方类型与云处方参数不作条件
        /// </summary>
        public System.Data.DataSet GetMainOrders(decimal patId, string presCode, int presType, bool isOutCloudPrescription, bool isAll)
        {
            return GetDALInstance<IMainOrderDAL>().SelectMainOrdersForCopy(patId, presCode);
        }

        /// <summary>
        /// 医疗医嘱复制时只取诊疗医嘱（ORDER_PROP 2）
        /// </summary>
        public System.Data.DataTable ReSetDataSetForCureMainOrder(System.Data.DataSet ds, ref string messageIsLab)
        {
            // Clone copies only the schema, and the rows are then imported one by one. For
            // example, rows with ORDER_PROP 1, 2, 2 give a table of two rows. messageIsLab is
            // never changed.
            System.Data.DataTable table = ds.Tables[0].Clone();
            foreach (System.Data.DataRow row in ds.Tables[0].Select("ORDER_PROP = 2"))
            {
                table.ImportRow(row);
            }
            return table;
        }
    }
}

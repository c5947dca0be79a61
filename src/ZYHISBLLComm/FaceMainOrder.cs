/*
 * Runs outpatient main-order work: counting today's orders, attaching request forms, listing
 * prescription orders and missing request forms, cancelling or deleting orders, and creating or
 * copying prescriptions. Cancel and delete follow the same order of steps. CanRemove checks the
 * found count and the charged state, then RemoveChargeTmps clears temporary charges and returns
 * virtual drug stock. After that, detail orders and then main orders are invalidated or deleted.
 * Copying rewrites each fetched order as a new unsigned order under the current user and saves it
 * as a new prescription through FaceOutPrescription.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZYHISDAL.Drug;
using ZYHISDAL.Order;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 门诊主医嘱公共业务
    /// </summary>
    public class FaceMainOrder : AbstractBLL
    {
        public FaceMainOrder(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public FaceMainOrder(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 门诊患者当日开过此医嘱的条数
        /// </summary>
        public int CheckIsHaveOrderToday(decimal patId, decimal orderId)
        {
            // "Today" is judged by the database clock, not the local machine.
            return GetDALInstance<IMainOrderDAL>().SelectTodayOrderCount(patId, orderId, DataBaseInfo.GetDataBaseNow());
        }

        /// <summary>
        /// 补录申请单：主医嘱ID → 申请单ID
        /// </summary>
        public bool ModifyMainOrderForRequestInfo(Dictionary<decimal, decimal> mainOrderVsRequestForm, int requestType)
        {
            IMainOrderDAL dal = GetDALInstance<IMainOrderDAL>();
            // All stops at the first pair whose update changes no row. Earlier pairs stay updated
            // and later ones are not tried. An empty dictionary returns true.
            return mainOrderVsRequestForm.All(p => dal.UpdateRequestForm(p.Key, p.Value, requestType) > 0);
        }

        /// <summary>
        /// 门诊医生站处方的主医嘱（prescriptionStatus 小于 0 时不限签名状态）
        /// </summary>
        public IList<MainOrders> GetMZYSZCFOrderForParam(string mainOrderIds, int prescriptionStatus)
        {
            return GetDALInstance<IMainOrderDAL>().SelectMainOrders(mainOrderIds, prescriptionStatus);
        }

        /// <summary>
        /// 处方中尚无申请单的主医嘱：表 0 检验、1 检查、2 其他、3 心电；检验、检查、心电只在其“签名前检查申请单”配置为 1 时查
        /// </summary>
        public DataSet GetMainOrdersNoRequestForm(decimal patId, string presCode, string mainOrderIds, string checkLis, string checkPacs, string checkEcg)
        {
            IMainOrderDAL dal = GetDALInstance<IMainOrderDAL>();
            // Index 2 (other) is always checked by passing "1". The order of this array fixes the
            // table order 0 to 3.
            string[] checks = { checkLis, checkPacs, "1", checkEcg };
            DataSet ds = new DataSet();
            for (int kind = 0; kind < checks.Length; kind++)
            {
                // The query runs for every kind, even when its switch is off.
                DataTable table = dal.SelectMainOrdersNoRequestForm(patId, presCode, mainOrderIds, kind);
                if (checks[kind] != "1")
                {
                    // A switched-off kind is cleared rather than skipped, so the DataSet always
                    // holds four tables with their columns.
                    table.Clear();
                }
                table.TableName = "Table" + kind;
                ds.Tables.Add(table);
            }
            return ds;
        }

        /// <summary>
        /// 医生取消（作废）患者的主医嘱：有不存在、已作废或已收费的医嘱时不取消，errorMsg 为原因
        /// </summary>
        public bool MainOrderStopByDoc(decimal patId, IList<decimal> mainOrderIds, ref string errorMsg)
        {
            string ids = string.Join(",", mainOrderIds);
            // Only fetched orders that belong to this patient are counted. The fetch must yield
            // one such order per requested id for CanRemove to pass.
            if (!CanRemove(GetDALInstance<IMainOrderDAL>().SelectMainOrders(ids, -1).Where(m => m.PatId == patId).Count(), mainOrderIds.Count, ids, ref errorMsg))
            {
                return false;
            }
            // Runs before the detail orders are invalidated; it finds the temporary charges
            // through those detail orders.
            RemoveChargeTmps(ids);
            GetDALInstance<IOutOrderDAL>().InvalidOutOrders(ids);
            return GetDALInstance<IMainOrderDAL>().InvalidMainOrders(ids, hisDataObj.UserSysId, hisDataObj.DeptId, hisDataObj.DateTimeNow);
        }

        /// <summary>
        /// 删去患者某卡下的主医嘱及其明细；有不存在、已作废或已收费的医嘱时不删
        /// </summary>
        public bool DropMainOrdersById(decimal patId, decimal cardId, IList<decimal> mainOrderIds)
        {
            string ids = string.Join(",", mainOrderIds);
            // The reason text is local and is dropped; callers see only false.
            string errorMsg = "";
            // Unlike cancelling, each order must also match the given card.
            int count = GetDALInstance<IMainOrderDAL>().SelectMainOrders(ids, -1).Where(m => m.PatId == patId && m.CardId == cardId).Count();
            if (!CanRemove(count, mainOrderIds.Count, ids, ref errorMsg))
            {
                return false;
            }
            // Must run before DeleteOutOrders, because it finds the temporary charges through the
            // detail orders that the next line deletes.
            RemoveChargeTmps(ids);
            GetDALInstance<IOutOrderDAL>().DeleteOutOrders(ids);
            return GetDALInstance<IMainOrderDAL>().DeleteMainOrders(ids);
        }

        /// <summary>
        /// 医嘱都有效且未收费时才可取消或删除
        /// </summary>
        private bool CanRemove(int validCount, int count, string ids, ref string errorMsg)
        {
            // validCount is the number found for the patient; count is the number requested.
            if (validCount != count)
            {
                errorMsg = "医嘱不存在或已作废";
                return false;
            }
            // One charged detail among the ids blocks the whole batch.
            if (GetDALInstance<IOutOrderDAL>().SelectChargedCount(ids) > 0)
            {
                errorMsg = "医嘱已收费";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 删去主医嘱明细转入的临时收费，药品退回所扣的科室虚库存
        /// </summary>
        private void RemoveChargeTmps(string mainOrderIds)
        {
            IList<OutOrders> outOrders = GetDALInstance<IOutOrderDAL>().SelectOutOrdersByMainOrderIds(mainOrderIds);
            IOutOrderChargeTmpDAL tmpDAL = GetDALInstance<IOutOrderChargeTmpDAL>();
            // Temporary charges are fetched by the ids of all detail orders under these main
            // orders, joined with commas.
            foreach (OutOrderChargeTmp tmp in tmpDAL.SelectOutOrderChargeTmpsByOrderIds(string.Join(",", outOrders.Select(o => o.OutOrderId))))
            {
                // Only stock-tracked rows give their quantity back to the virtual stock of the
                // detail order's executing department and drug.
                if (tmp.IsStore)
                {
                    // First throws if a temporary charge points to no detail order in the list.
                    OutOrders o = outOrders.First(x => x.OutOrderId == tmp.OrderId);
                    GetDALInstance<IDrugStockDAL>().UpdateStockVirtual(o.ExeDeptId, o.DrugProduceId, tmp.Quantity);
                }
                // Every fetched row is deleted, whether stock-tracked or not.
                tmpDAL.DeleteOutOrderChargeTmpById(tmp.AutoId);
            }
        }

        /// <summary>
        /// 为各患者生成新处方号：成功为 ""，失败为 "程序错误！"
        /// </summary>
        public string CreatePresCode(IList<decimal> outPatIds)
        {
            // One OutOrderBL shares this object's transfer and context for all patients.
            ZYHISBLLComm.Order.OutOrderBL outOrderBL = new ZYHISBLLComm.Order.OutOrderBL(transfer, hisDataObj);
            foreach (decimal outPatId in outPatIds)
            {
                // Stops at the first failure; patients processed before it keep their new codes.
                if (!outOrderBL.CreatePresCode(outPatId))
                {
                    return "程序错误！";
                }
            }
            return "";
        }

        /// <summary>
        /// 删除前检查：主医嘱（ID 逗号分隔）都存在、有效且处方未签名
        /// </summary>
        public bool CheckMainOrderStausBeforeDelByIds(string mainOrderIds)
        {
            // Ids are split, blanks dropped and duplicates removed before counting. For example,
            // "5,7,,7" counts 2, so the database must report exactly 2 unsigned orders.
            return GetDALInstance<IMainOrderDAL>().SelectUnsignedCount(mainOrderIds) == mainOrderIds.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).Distinct().Count();
        }

        /// <summary>
        /// 删去主医嘱（ID 逗号分隔）及其牙位；没有可删的为 false
        /// </summary>
        public bool RemoveMainOrdersById(string mainOrderIds)
        {
            return GetDALInstance<IMainOrderDAL>().DeleteMainOrders(mainOrderIds);
        }

        /// <summary>
        /// 把主医嘱复制为患者本次挂号、就诊的一张新处方（处方类型取原处方的）；成功时 presCode 为新处方号，否则为原因
        /// </summary>
        public bool CopyMainOrders(IList<decimal> mainOrderIds, decimal patId, decimal cardId, decimal registerId, decimal docRegisterId, ref string presCode)
        {
            IMainOrderDAL dal = GetDALInstance<IMainOrderDAL>();
            IList<MainOrders> orders = dal.SelectMainOrders(StringHelper.GetStrJoinFromList(mainOrderIds, ","), -1);
            // An empty fetch stops here with a reason in presCode, before any save.
            if (orders.Count == 0)
            {
                presCode = "没有要复制的医嘱！";
                return false;
            }
            // The type comes from the first order's prescription only. Orders taken from several
            // prescriptions all get that type.
            OutPrescriptionInfo info = GetDALInstance<IOutPrescriptionInfoDAL>().SelectOutPrescriptionInfo(orders[0].PresCode);
            foreach (MainOrders order in orders)
            {
                // Each fetched object is reused in place. Its id is reset to 0, and its owner,
                // visit, status, creator, department and times are replaced with the target
                // patient and current context.
                order.MainOrderId = 0;
                order.PatId = patId;
                order.CardId = cardId;
                order.RegisterId = registerId;
                order.DocRegisterId = docRegisterId;
                order.OrderStatus = 0;
                order.DocSysId = hisDataObj.UserSysId;
                order.BillDeptId = hisDataObj.DeptId;
                order.CreateTime = hisDataObj.DateTimeNow;
                order.CreateSysTime = hisDataObj.DateTimeNow;
                // Clearing the signer leaves the copy unsigned.
                order.SignSysId = null;
            }
            ZYHISBLLComm.Order.ParamMainOrders param = new ZYHISBLLComm.Order.ParamMainOrders();
            param.MainOrdersList = orders;
            param.PatId = patId;
            param.CardId = cardId;
            param.PrescriptionType = info == null ? "" : info.PrescriptionType;
            param.PrintCount = 1;
            // Every copy is a single-print prescription with custom class "-1".
            param.PresCustomClassId = "-1";
            // A save failure becomes false, with the exception text returned in presCode.
            try
            {
                presCode = new FaceOutPrescription(transfer, hisDataObj).SaveOutPrescription(param);
                return true;
            }
            catch (System.Exception ex)
            {
                presCode = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 患者的有效处方，新开的在前
        /// </summary>
        public List<OutPrescriptionInfo> GetOutPrescriptionInfoByPatId(decimal outPatId)
        {
            return GetDALInstance<IMainOrderDAL>().SelectOutPrescriptionInfoByPatId(outPatId);
        }
    }
}

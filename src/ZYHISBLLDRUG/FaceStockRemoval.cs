/*
 * Moves drug stock between departments through out-storage bills whose status goes from NotTallied
 * to WaitMakeSure to Received. Saving checks stock but does not change it. TallyBill by the out
 * department subtracts stock, then either receives at once or leaves the bill waiting, as
 * NeedMakeSure's configuration decides. The in department then confirms through MakeSureBill or
 * TallyBill, both of which add stock through Receive. TallyBill and MakeSureBill run through Run,
 * which joins a caller's transaction or opens and commits its own.
 */
using System.Collections.Generic;
using System.Linq;
using ZYHISBLLComm;
using ZYHISDAL.Drug;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLDRUG
{
    /// <summary>
    /// 库存移出（出库单）门面：保存、记账（出库科室减库存，入库科室加库存）、入库确认、删除
    /// </summary>
    public class FaceStockRemoval : AbstractBLL
    {
        /// <summary>
        /// 出库单状态：0 未记账 1 已出库待入库确认 2 已入库
        /// </summary>
        private const int NotTallied = 0, WaitMakeSure = 1, Received = 2;

        public FaceStockRemoval(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 保存出库单（不动库存），id 为新单据ID；成功返回 "保存成功"，否则返回原因且 id 不变
        /// </summary>
        /// <param name="deptType">出库科室类型</param>
        /// <param name="outClassId">单据类别：0 药房出库 10 药库出库</param>
        public string SaveOutStorgeBill2(ParamStockRemvoalBillSave param, DepartmentType deptType, int outClassId, ref decimal id)
        {
            // A null or empty detail list returns the reason without any database access.
            if (param.Details == null || param.Details.Count == 0)
            {
                return "出库单没有明细！";
            }
            IDrugStockDAL stockDAL = GetDALInstance<IDrugStockDAL>();
            // Every detail is checked before the transaction opens; the check holds only at save
            // time and reserves nothing, which is why TallyBill relies on the result of the stock
            // update.
            foreach (ParamStockRemvoalDetail detail in param.Details)
            {
                PharmacyDrugStock stock = stockDAL.SelectDrugStockById(detail.StockId);
                if (stock == null || stock.DeptId != param.DeptOut)
                {
                    return "出库科室 " + param.DeptOut + " 没有库存 " + detail.StockId.ToString("G0") + "！";
                }
                if (stock.Quantity < detail.Quantity)
                {
                    return "库存 " + detail.StockId.ToString("G0") + " 不足 " + detail.Quantity.ToString("G0") + "！";
                }
            }
            // The main row and its details are written through one transaction and executed
            // together below.
            ITransfer tran = new Transfer();
            IOutStorageDAL outStorageDAL = GetDALInstance<IOutStorageDAL>(tran);
            // The code is "CK" plus the serial zero-padded to eight digits, e.g. 123 gives
            // CK00000123; BillClassId takes the outClassId argument, while OutClassId comes from
            // the bill parameters.
            decimal mainId = outStorageDAL.InsertOutStorageMain(new OutStorageMain
            {
                DeptOut = param.DeptOut, DeptIn = param.DeptIn, OutClassId = param.OutClassId, BillClassId = outClassId, Mark = param.Mark,
                IsRefund = param.IsRefund, Status = NotTallied, OperatorId = hisDataObj.UserSysId, CreateTime = hisDataObj.DateTimeNow,
                HospitalId = hisDataObj.HospitalId, OutStorageCode = "CK" + GetDALInstance<ZYHISDAL.ICreateSerial>(tran).GetNewSerial("OUT_STORAGE_CODE").ToString("00000000")
            });
            foreach (ParamStockRemvoalDetail detail in param.Details)
            {
                outStorageDAL.InsertOutStorageDetail(new OutStorageDetail
                {
                    OutStorageMainId = mainId, StockId = detail.StockId, DrugSpecId = detail.DrugSpecId, Quantity = detail.Quantity, DetailMemo = detail.DetailMemo
                });
            }
            tran.ExecuteAll();
            // id is set only after ExecuteAll returns, so an early return leaves the caller's
            // value unchanged.
            id = mainId;
            return "保存成功";
        }

        /// <summary>
        /// 保存出库单：成功返回 "保存成功|新单据ID"，否则返回原因
        /// </summary>
        public string SaveOutStorgeBillReMainId(ParamStockRemvoalBillSave param, DepartmentType deptType, int outClassId)
        {
            decimal id = 0;
            string result = SaveOutStorgeBill2(param, deptType, outClassId, ref id);
            // Success is detected by exact text, giving for example "保存成功|57".
            return result == "保存成功" ? result + "|" + id.ToString("G0") : result;
        }

        /// <summary>
        /// 单据记账（同 TallyBill）：成功返回 ""，否则返回原因
        /// </summary>
        public string TallyBill2(decimal id, DepartmentType deptType, int outClassId, ITransfer tran, object reserve)
        {
            string result = TallyBill(id, deptType, outClassId, tran, reserve);
            // Only TallyBill's success text maps to an empty string; any other text is returned
            // unchanged.
            return result == "记账成功" ? "" : result;
        }

        /// <summary>
        /// 单据记账：出库科室记账时减出库库存，不需入库确认时同时加入库科室库存；待确认的单据由入库科室记账入库。成功返回 "记账成功"
        /// </summary>
        /// <param name="tran">调用方的事务，null 时自开自交</param>
        /// <param name="reserve">保留</param>
        public string TallyBill(decimal id, DepartmentType deptType, int outClassId, ITransfer tran, object reserve)
        {
            return Run(tran, t =>
            {
                OutStorageMain bill = GetDALInstance<IOutStorageDAL>(t).SelectOutStorageMain(id);
                if (bill == null)
                {
                    return "出库单 " + id.ToString("G0") + " 不存在！";
                }
                // Tested before the status check: a waiting bill opened by the in department is
                // received here, just as MakeSureBill would do.
                if (bill.Status == WaitMakeSure && hisDataObj.DeptId == bill.DeptIn)
                {
                    Receive(t, bill);
                    return "记账成功";
                }
                if (bill.Status != NotTallied)
                {
                    return "出库单 " + id.ToString("G0") + " 已记账！";
                }
                if (hisDataObj.DeptId != bill.DeptOut)
                {
                    return "出库单 " + id.ToString("G0") + " 不是本科室出库的单据！";
                }
                IDrugStockDAL stockDAL = GetDALInstance<IDrugStockDAL>(t);
                foreach (OutStorageDetail detail in GetDALInstance<IOutStorageDAL>(t).SelectOutStorageDetail(id))
                {
                    // A false result from the update is treated as a shortfall.
                    // LastOperationSuccess is set false, and decrements already issued for earlier
                    // details are in the same transaction; with a caller's tran, the flag is left
                    // for the caller.
                    if (!stockDAL.UpdateDrugStockQuantity(detail.StockId, -detail.Quantity))
                    {
                        t.LastOperationSuccess = false;
                        return "库存 " + detail.StockId.ToString("G0") + " 不足，记账失败！";
                    }
                }
                // The configuration decides whether the in department must confirm or the stock
                // moves now.
                if (NeedMakeSure(bill))
                {
                    GetDALInstance<IOutStorageDAL>(t).UpdateOutStorageStatus(id, WaitMakeSure, hisDataObj.UserSysId, hisDataObj.DateTimeNow);
                }
                else
                {
                    Receive(t, bill);
                }
                return "记账成功";
            });
        }

        /// <summary>
        /// 入库科室确认已出库的单据，加入库科室库存；成功返回 "执行成功"
        /// </summary>
        public string MakeSureBill(decimal id, DepartmentType deptType, int outClassId, string memo, ITransfer tran)
        {
            return Run(tran, t =>
            {
                OutStorageMain bill = GetDALInstance<IOutStorageDAL>(t).SelectOutStorageMain(id);
                // A missing bill and a bill in another status get the same message.
                if (bill == null || bill.Status != WaitMakeSure)
                {
                    return "出库单 " + id.ToString("G0") + " 不是待确认的单据！";
                }
                if (hisDataObj.DeptId != bill.DeptIn)
                {
                    return "出库单 " + id.ToString("G0") + " 不是入本科室的单据！";
                }
                Receive(t, bill);
                return "执行成功";
            });
        }

        /// <summary>
        /// 删除未记账的出库单；成功返回 "删除成功"
        /// </summary>
        public string DeleteOutBill(decimal id, DepartmentType deptType, int outClassId)
        {
            // The bill is read outside any transaction; only the delete runs in a new one.
            IOutStorageDAL outStorageDAL = GetDALInstance<IOutStorageDAL>();
            OutStorageMain bill = outStorageDAL.SelectOutStorageMain(id);
            if (bill == null)
            {
                return "出库单 " + id.ToString("G0") + " 不存在！";
            }
            if (bill.Status != NotTallied)
            {
                return "出库单 " + id.ToString("G0") + " 已记账，不能删除！";
            }
            ITransfer tran = new Transfer();
            GetDALInstance<IOutStorageDAL>(tran).DeleteOutStorage(id);
            tran.ExecuteAll();
            return "删除成功";
        }

        /// <summary>
        /// 药库出库单看 StorageTracOut/InStorageTallyMakeSure，药房出库单看 InPharmacyConfig/IInPharmacyBL
        /// </summary>
        private static bool NeedMakeSure(OutStorageMain bill)
        {
            // BillClassId 10 is the 药库出库 class documented on SaveOutStorgeBill2; any other class
            // reads the pharmacy setting.
            return bill.BillClassId == 10
                ? ConfigDrug.GetConfigValueForValue("StorageTracOut", "InStorageTallyMakeSure") == "1"
                : ConfigDrug.GetConfigValueForValue("InPharmacyConfig", "IInPharmacyBL") == "InPharmacyTallyMakeSureChangeBL";
        }

        /// <summary>
        /// 入库：每条明细加到入库科室同药品、同包装、同批号的库存上，没有时新建一批
        /// </summary>
        private void Receive(ITransfer t, OutStorageMain bill)
        {
            IDrugStockDAL stockDAL = GetDALInstance<IDrugStockDAL>(t);
            IOutStorageDAL outStorageDAL = GetDALInstance<IOutStorageDAL>(t);
            foreach (OutStorageDetail detail in outStorageDAL.SelectOutStorageDetail(bill.OutStorageMainId))
            {
                PharmacyDrugStock source = stockDAL.SelectDrugStockById(detail.StockId);
                // In the in department, an existing batch matches on the same package unit and
                // batch number.
                PharmacyDrugStock target = stockDAL.SelectPharmacyDrugStock(bill.DeptIn, source.DrugStockIdSpec)
                    .FirstOrDefault(s => s.PackageUnitId == source.PackageUnitId && s.BatchNo == source.BatchNo);
                if (target != null)
                {
                    stockDAL.UpdateDrugStockQuantity(target.Id, detail.Quantity);
                }
                else
                {
                    // Otherwise the source stock object is reused: Id is reset, and department and
                    // quantity are replaced, so the new batch copies the remaining fields from the
                    // source batch.
                    source.Id = 0;
                    source.DeptId = bill.DeptIn;
                    source.Quantity = detail.Quantity;
                    stockDAL.InsertDrugStock(source);
                }
            }
            // The status becomes Received once all details are added.
            outStorageDAL.UpdateOutStorageStatus(bill.OutStorageMainId, Received, hisDataObj.UserSysId, hisDataObj.DateTimeNow);
        }

        /// <summary>
        /// 在调用方事务 tran 中执行；tran 为 null 时自开事务并提交（LastOperationSuccess 为 false 时回滚）
        /// </summary>
        private static string Run(ITransfer tran, System.Func<ITransfer, string> work)
        {
            // A new transaction is opened only when no caller transaction is given.
            ITransfer t = tran ?? new Transfer();
            try
            {
                string result = work(t);
                if (tran == null)
                {
                    t.ExecuteAll();
                }
                return result;
            }
            catch
            {
                // Only a transaction opened here is rolled back; the exception is rethrown either
                // way.
                if (tran == null)
                {
                    t.RollbackTran();
                }
                throw;
            }
        }
    }
}

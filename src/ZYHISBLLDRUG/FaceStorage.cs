/*
 * Saves, audits and tallies stock-in bills and adjusts department drug stock directly.
 * SaveInStorageBill checks every detail row before it writes the main bill and its details through
 * one Transfer. Tallying reads each bill's details and routes each one either to ReturnStock or to
 * ChangeBatch, and ChangeStock uses the same ChangeBatch. Each of these write methods builds its
 * own Transfer and calls ExecuteAll only after every item passes. On the first failure it calls
 * RollbackTran and returns the message. A bill is meant to be saved first, optionally audited,
 * then tallied, and tallying refuses bills that are missing, already tallied or rejected.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZYHISBLLComm;
using ZYHISDAL.COMM;
using ZYHISDAL.DICT;
using ZYHISDAL.Drug;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLDRUG
{
    /// <summary>
    /// 药库门面：入库单的保存、审核、记账（加减科室实际库存与虚库存），科室库存的直接增减
    /// </summary>
    public class FaceStorage : AbstractBLL
    {
        public FaceStorage(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// This overload hands a transfer to the base class, but the save, tally and stock-change
        /// methods below still create their own Transfer for their writes.
        /// </summary>
        public FaceStorage(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 出库科室的类型：DEPT_CLASS_ID 5 药库、4 药房，其余（或无此科室）为 Other
        /// </summary>
        public DepartmentType QueryOutStorageDept(string deptId)
        {
            Department dept = GetDALInstance<IDepartmentDAL>().SelectDepartmentById(deptId, false);
            // A missing department, or any class id other than Storage's or Pharmacy's, falls to
            // Other. A matching id is cast straight back to the enum.
            if (dept != null && (dept.DeptClassId == (int)DepartmentType.Storage || dept.DeptClassId == (int)DepartmentType.Pharmacy))
            {
                return (DepartmentType)dept.DeptClassId;
            }
            return DepartmentType.Other;
        }

        /// <summary>
        /// 保存入库单（不动库存）：科室为空时取当前科室，总金额按进价计；成功返回 ""，新单据ID写回 InStorageMainModel.InStorageId
        /// </summary>
        public string SaveInStorageBill(ParamInStorage param)
        {
            InStorageMain main = param.InStorageMainModel;
            DataTable table = param.InStorageDetailTable;
            // A null or empty detail table is refused before any row is read.
            if (table == null || table.Rows.Count == 0)
            {
                return "入库单没有明细！";
            }
            List<InStorageDetail> details = new List<InStorageDetail>();
            // Every row is parsed and checked before anything is written, so one bad row saves
            // nothing. A non-numeric cell throws from Convert.ToDecimal, and a non-empty,
            // unparseable ExpireDate throws from Convert.ToDateTime.
            foreach (DataRow row in table.Rows)
            {
                // Price columns are read as PurchasePirce and RetailPirce exactly as spelled. An
                // absent column reads as 0 or empty, and a blank ExpireDate becomes
                // DateTime.MinValue.
                InStorageDetail detail = new InStorageDetail
                {
                    DrugSpecId = Number(row, "DrugSpecId"), PackageUnitId = (int)Number(row, "PackageUnitId"), BatchNo = Cell(row, "BatchNo"),
                    ProducAreaId = Number(row, "ProducAreaId"), Quantity = Number(row, "Quantity"), PurchasePrice = Number(row, "PurchasePirce"),
                    RetailPrice = Number(row, "RetailPirce"), ExpireDate = Cell(row, "ExpireDate") == "" ? DateTime.MinValue : Convert.ToDateTime(Cell(row, "ExpireDate")),
                    ApprovalNo = Cell(row, "ApprovalNo"), DataSourceId = Cell(row, "DataSourceId"), AbatementFromId = Number(row, "AbatementFromId")
                };
                DateTime productionDate;
                // ProductionDate is optional: if the cell fails to parse, the model keeps its
                // default instead of throwing.
                if (DateTime.TryParse(Cell(row, "ProductionDate"), out productionDate))
                {
                    detail.ProductionDate = productionDate;
                }
                // The spec must exist in the local drug spec table, which costs one DAL lookup per
                // row.
                if (GetDALInstance<IDrugDictCloudVsLocalDAL>().SelectDrugSpecTableInfo(detail.DrugSpecId).Tables[0].Rows.Count == 0)
                {
                    return "药品规格 " + detail.DrugSpecId.ToString("G0") + " 不存在！";
                }
                // Negative quantities pass because tallying treats them as returns; only zero is
                // refused.
                if (detail.Quantity == 0)
                {
                    return "药品规格 " + detail.DrugSpecId.ToString("G0") + " 的数量不能为 0！";
                }
                details.Add(detail);
            }
            main.DeptId = string.IsNullOrEmpty(main.DeptId) ? hisDataObj.DeptId : main.DeptId;
            main.OperatorId = hisDataObj.UserSysId;
            main.CreateTime = hisDataObj.DateTimeNow;
            main.HospitalId = hisDataObj.HospitalId;
            // Due is valued at purchase price, for example rows of 10 × 2.5 and 4 × 3 give 37.
            main.Due = details.Sum(d => d.Quantity * d.PurchasePrice);
            // Saving never moves stock; quantities reach the stock tables only through
            // TallyInStorageToDrugStore.
            main.IsTally = false;
            if (param.IsAutoTally)
            {
                //自动记账的单据保存即审核通过
                main.AuditStatus = 2;
                main.AuditorId = hisDataObj.UserSysId;
                main.AuditTime = hisDataObj.DateTimeNow;
            }
            // The main bill and its details share one Transfer and are written together by
            // ExecuteAll.
            ITransfer tran = new Transfer();
            IInStorageDAL inStorageDAL = GetDALInstance<IInStorageDAL>(tran);
            decimal id = inStorageDAL.InsertInStorageMain(main);
            foreach (InStorageDetail detail in details)
            {
                detail.InStorageId = id;
                inStorageDAL.InsertInStorageDetail(detail);
            }
            tran.ExecuteAll();
            // The new id is written to the caller's model after ExecuteAll, so the caller can pass
            // it on to tallying.
            main.InStorageId = id;
            return "";
        }

        /// <summary>
        /// 审核未审核、未记账的入库单：status 2 通过，1 拒绝；成功返回 ""
        /// </summary>
        public string AuditInStorageBill(decimal id, int status)
        {
            IInStorageDAL inStorageDAL = GetDALInstance<IInStorageDAL>();
            InStorageMain main = inStorageDAL.SelectInStorageMain(id);
            // The status is checked after the bill is loaded, and any value other than 1 or 2 is
            // refused with no write.
            if (status != 1 && status != 2)
            {
                return "审核状态只能为 1（拒绝）或 2（通过）！";
            }
            // Only an untallied bill still at status 0 can be audited, so a second audit of the
            // same bill is refused.
            if (main == null || main.IsTally || main.AuditStatus != 0)
            {
                return "入库单 " + id.ToString("G0") + " 不存在、已记账或已审核！";
            }
            inStorageDAL.UpdateInStorageAudit(id, status, hisDataObj.UserSysId, hisDataObj.DateTimeNow);
            return "";
        }

        /// <summary>
        /// 入库单记账：明细数量加到入库科室的库存批次与虚库存上（退库为负数，减原批次）；全部成功返回 "记账成功"，否则一张也不记
        /// </summary>
        /// <param name="outClassId">医嘱分类（入库不分）</param>
        /// <param name="deptId">执行科室，不空时须为入库单的科室</param>
        public string TallyInStorageToDrugStore(decimal inStorageId, int outClassId, string deptId)
        {
            return TallyInStorageToDrugStore(new List<decimal> { inStorageId }, outClassId, deptId);
        }

        public string TallyInStorageToDrugStore(IList<decimal> inStorageIds, int outClassId, string deptId)
        {
            // One Transfer spans all the listed bills: the first bill that fails rolls back the
            // whole batch and its message is returned.
            ITransfer tran = new Transfer();
            IInStorageDAL inStorageDAL = GetDALInstance<IInStorageDAL>(tran);
            foreach (decimal id in inStorageIds)
            {
                InStorageMain main = inStorageDAL.SelectInStorageMain(id);
                // The checks run in order: missing or tallied, then rejected (status 1), then
                // department mismatch. An unaudited bill (status 0) passes. For example, deptId
                // "A" against a bill of dept "B" gives the third message.
                string error = main == null || main.IsTally ? "入库单 " + id.ToString("G0") + " 不存在或已记账！"
                    : main.AuditStatus == 1 ? "入库单 " + id.ToString("G0") + " 审核未通过！"
                    : !string.IsNullOrEmpty(deptId) && deptId != main.DeptId ? "入库单 " + id.ToString("G0") + " 不是科室 " + deptId + " 的！" : "";
                // When an error is already set, the loop runs over an empty list, so no stock is
                // touched.
                foreach (InStorageDetail detail in error == "" ? inStorageDAL.SelectInStorageDetail(id) : new List<InStorageDetail>())
                {
                    PharmacyDrugStock batch = new PharmacyDrugStock
                    {
                        DeptId = main.DeptId, HospitalId = main.HospitalId, DrugStockIdSpec = detail.DrugSpecId, PackageUnitId = detail.PackageUnitId,
                        BatchNo = detail.BatchNo, ExpireDate = detail.ExpireDate, PurchasePrice = detail.PurchasePrice, Quantity = detail.Quantity,
                        ApprovalNo = detail.ApprovalNo, ProductionDate = detail.ProductionDate, ProducAreaId = detail.ProducAreaId, FirmId = main.FirmId
                    };
                    // A negative quantity with AbatementFromId above 0 is taken from that exact
                    // stock row by ReturnStock. Every other detail, positive or negative, goes to
                    // ChangeBatch with virtual stock. For example, -3 with AbatementFromId 88
                    // takes 3 from row 88.
                    if (detail.Quantity < 0 && detail.AbatementFromId > 0 ? !ReturnStock(tran, main.DeptId, detail) : !ChangeBatch(tran, batch, true))
                    {
                        error = "药品规格 " + detail.DrugSpecId.ToString("G0") + " 批号 " + detail.BatchNo + " 库存不足，不能退库！";
                        break;
                    }
                }
                if (error != "")
                {
                    tran.RollbackTran();
                    return error;
                }
                // The bill is marked tallied by the current user only after all its details have
                // succeeded.
                inStorageDAL.UpdateInStorageTally(id, hisDataObj.UserSysId, hisDataObj.DateTimeNow);
            }
            tran.ExecuteAll();
            return "记账成功";
        }

        /// <summary>
        /// 直接增减科室库存（不记单据）：items 每行 DrugSpecId、PackageUnitId、BatchNo、ExpireDate、PurchasePrice、Quantity，sign 为 1 加、-1 减（减时先进先出，
        /// 批号不空时只减该批）；withVirtual 时同增减虚库存。全部成功返回 ""，否则一行也不改
        /// </summary>
        public string ChangeStock(string deptId, DataTable items, int sign, bool withVirtual)
        {
            ITransfer tran = new Transfer();
            // All rows share one tran, so the first bad row rolls back every change made for the
            // earlier rows.
            foreach (DataRow row in items.Rows)
            {
                // The quantity is signed here: sign -1 with Quantity 5 gives -5, which ChangeBatch
                // then reduces.
                PharmacyDrugStock batch = new PharmacyDrugStock
                {
                    DeptId = deptId, HospitalId = hisDataObj.HospitalId, DrugStockIdSpec = Number(row, "DrugSpecId"), PackageUnitId = (int)Number(row, "PackageUnitId"),
                    BatchNo = Cell(row, "BatchNo"), PurchasePrice = Number(row, "PurchasePrice"), Quantity = sign * Number(row, "Quantity"),
                    ExpireDate = Cell(row, "ExpireDate") == "" ? DateTime.MinValue : Convert.ToDateTime(Cell(row, "ExpireDate"))
                };
                // When sign is ±1, Quantity * sign equals the input quantity, so a zero or
                // negative input is refused. Sign 0 makes every row fail. For example, sign -1 and
                // Quantity 5 give -5 × -1 = 5, which passes.
                if (batch.Quantity * sign <= 0 || !ChangeBatch(tran, batch, withVirtual))
                {
                    tran.RollbackTran();
                    return "科室 " + deptId + " 药品规格 " + batch.DrugStockIdSpec.ToString("G0") + (batch.Quantity * sign <= 0 ? " 的数量不对！" : " 库存不足！");
                }
            }
            tran.ExecuteAll();
            return "";
        }

        /// <summary>
        /// 按 batch.Quantity 增减库存：加到同药品、同包装、同批号的批次上（没有时新建）；减时先进先出（批号不空时只减该批），不足时返回 false
        /// </summary>
        private bool ChangeBatch(ITransfer tran, PharmacyDrugStock batch, bool withVirtual)
        {
            IDrugStockDAL stockDAL = GetDALInstance<IDrugStockDAL>(tran);
            // A candidate row has the same package unit and the same batch number, with null read
            // as empty. When reducing without a batch number, any batch of that unit is a
            // candidate.
            List<PharmacyDrugStock> stocks = stockDAL.SelectPharmacyDrugStock(batch.DeptId, batch.DrugStockIdSpec).Where(s => s.PackageUnitId == batch.PackageUnitId
                && ((batch.Quantity < 0 && string.IsNullOrEmpty(batch.BatchNo)) || (s.BatchNo ?? "") == (batch.BatchNo ?? ""))).ToList();
            // Virtual stock moves before the sufficiency check, so when false is returned the
            // caller must roll back tran to undo it.
            if (withVirtual)
            {
                stockDAL.UpdateStockVirtual(batch.DeptId, batch.DrugStockIdSpec, batch.Quantity);
            }
            // An addition goes to the first matching row, or to a new row when none match; an
            // insert counts as success when it returns an id above 0.
            if (batch.Quantity > 0)
            {
                if (stocks.Count > 0)
                {
                    return stockDAL.UpdateDrugStockQuantity(stocks[0].Id, batch.Quantity);
                }
                return stockDAL.InsertDrugStock(batch) > 0;
            }
            decimal rest = -batch.Quantity;
            // The total of all candidate rows is checked before any update, so a shortfall changes
            // no row quantity.
            if (stocks.Sum(s => s.Quantity) < rest)
            {
                return false;
            }
            // Rows with a positive quantity are drawn down in the order the DAL returns them. For
            // example, rows 3 and 5 with -6 take 3 then 3, leaving 0 and 2.
            foreach (PharmacyDrugStock stock in stocks.Where(s => s.Quantity > 0))
            {
                decimal take = Math.Min(rest, stock.Quantity);
                stockDAL.UpdateDrugStockQuantity(stock.Id, -take);
                rest -= take;
            }
            return true;
        }

        /// <summary>
        /// 退库明细减它所退的那批库存（须为入库单科室的同一药品）及虚库存，不足时返回 false
        /// </summary>
        private bool ReturnStock(ITransfer tran, string deptId, InStorageDetail detail)
        {
            IDrugStockDAL stockDAL = GetDALInstance<IDrugStockDAL>(tran);
            // AbatementFromId names the stock row being returned against. A missing row, a row
            // from another department or spec, or a failed update gives false.
            PharmacyDrugStock stock = stockDAL.SelectDrugStockById(detail.AbatementFromId);
            // detail.Quantity is negative here, so adding it reduces the row. The virtual stock
            // then gets the same negative amount.
            if (stock == null || stock.DeptId != deptId || stock.DrugStockIdSpec != detail.DrugSpecId || !stockDAL.UpdateDrugStockQuantity(stock.Id, detail.Quantity))
            {
                return false;
            }
            return stockDAL.UpdateStockVirtual(deptId, detail.DrugSpecId, detail.Quantity);
        }

        private static string Cell(DataRow row, string column)
        {
            // An absent column gives empty, and a DBNull cell also converts to empty through
            // Convert.ToString.
            return row.Table.Columns.Contains(column) ? Convert.ToString(row[column]) : "";
        }

        private static decimal Number(DataRow row, string column)
        {
            // Empty reads as 0; any other text goes to Convert.ToDecimal, which throws when it is
            // not numeric.
            return Cell(row, column) == "" ? 0 : Convert.ToDecimal(Cell(row, column));
        }
    }
}

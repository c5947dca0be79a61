/*
 * Exposes drug-storage operations as string-in, string-out calls. Request XML is parsed with Root,
 * Text and Items and handed to FaceStorage, FaceStockRemoval and DAL objects, and Answer wraps the
 * outcome in the root/IsSucce/MessageRes envelope. Most public methods go through Run, which first
 * calls Login to replace the shared hisDataObj with a context built from the operator's
 * department, user and hospital, and every later step reads that field. The lookup methods return
 * named DataTables instead. ExecptionCustom and bad number or XML input come back as a False
 * answer rather than as an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using ZYHISBLLComm;
using ZYHISBLLDRUG;
using ZYHISDAL.COMM;
using ZYHISDAL.DICT;
using ZYHISDAL.Drug;
using ZYHISModel;
using ZYUtilTools;

namespace HISWebService.Drug
{
    /// <summary>
    /// 药品入库：入库单、生产厂家与产地、药品与规格字典、库存、出库单、调价、院外药品退库。
    /// 入参 XML 的根为 root，多行为 root 下的 Item；返回 &lt;root&gt;&lt;IsSucce&gt;True|False&lt;/IsSucce&gt;&lt;MessageRes&gt;原因&lt;/MessageRes&gt;…&lt;/root&gt;
    /// </summary>
    public class InStorage : AbstractBLL, IInStorage
    {
        public void DoWork()
        {
        }

        /// <summary>
        /// 创建入库单：strMain 为 InStorageMain 的字段（DeptId、FirmId、InStorageClassId、BuyerId、Memo），strDetail 每个 Item 为一条明细
        /// （DrugSpecId、PackageUnitId、BatchNo、ExpireDate、ProducAreaId、Quantity、PurchasePirce、RetailPirce）
        /// </summary>
        public string AddNewDrug(string strMain, string strDetail, string UserSysId)
        {
            return Run(UserSysId, () =>
            {
                // The main fields map onto InStorageMain. Each Item becomes a string-typed row
                // whose column names are the Item's child element names.
                ParamInStorage param = new ParamInStorage { InStorageMainModel = ModelXml.FromXML<InStorageMain>(Root(strMain)), InStorageDetailTable = Items(strDetail) };
                // An empty message means the bill was saved. InStorageId is read back from the
                // same model after saving.
                string message = new FaceStorage(hisDataObj).SaveInStorageBill(param);
                return Answer(message == "", message, Node("InStorageId", param.InStorageMainModel.InStorageId.ToString("G0")));
            });
        }

        public DataTable getFirmsByCode(string code)
        {
            // Named gives the first result table a name so it can be XML-serialized in the
            // response; the two lookups below do the same with their own names.
            return Named(GetDALInstance<IDrugDAL>().SelectFirms(code), "FIRM");
        }

        public DataTable getProducAreasByCode(string code)
        {
            return Named(GetDALInstance<IDrugDAL>().SelectProducAreas(code), "PRODUC_AREA");
        }

        public DataTable getDrugsInStoragByCode(string code)
        {
            return Named(GetDALInstance<IDrugDAL>().SelectDrugSpecs(code), "DRUG_SPEC");
        }

        /// <summary>
        /// 院区内有效的系统用户（采购员），code 为输入码、工号或姓名
        /// </summary>
        public DataTable getUsersCode(string code, string HospitalId)
        {
            // A null code or HospitalId becomes an empty string; the other literal arguments go to
            // the DAL unchanged.
            return Named(GetDALInstance<ISystemUserDAL>().SelectUserInfoByInputCode(code ?? "", "-1", "", "", HospitalId ?? "", "", "0", "0", "", ""), "USERS");
        }

        /// <summary>
        /// 库存批次：paramXml 为 &lt;root&gt;&lt;DrugSpecIds&gt;逗号相隔&lt;/DrugSpecIds&gt;&lt;DeptIds&gt;逗号相隔的保存科室&lt;/DeptIds&gt;&lt;/root&gt;，空为不限
        /// </summary>
        public string getInventory(string paramXml)
        {
            // Run gets null here, so Login is skipped and the current hisDataObj stays in place;
            // no operator is needed.
            return Run(null, () =>
            {
                XmlNode root = Root(paramXml);
                // A missing DrugSpecIds or DeptIds element reads as empty text. Each result row
                // becomes an Item element whose children are the table's columns.
                return Answer(true, "", Rows(GetDALInstance<IDrugStockDAL>().SelectInventory(Text(root, "DrugSpecIds"), Text(root, "DeptIds")).Tables[0], "Item"));
            });
        }

        /// <summary>
        /// 入库单（| 相隔）记账入库
        /// </summary>
        public string TallyInStorageToDrugStore(string inStorageIds, string userSysId, int outClassId, string deptId)
        {
            return Run(userSysId, () =>
            {
                // Ids splits on '|' and drops empty pieces, so "12||15|" gives 12 and 15. A
                // non-numeric piece throws FormatException, which Run returns as a False answer.
                string message = new FaceStorage(hisDataObj).TallyInStorageToDrugStore(Ids(inStorageIds, '|'), outClassId, deptId);
                // Only the exact text 记账成功 counts as success; any other message, even an empty
                // one, is a failure.
                return Answer(message == "记账成功", message);
            });
        }

        /// <summary>
        /// 新建药品：paramXml 为 DRUG 的字段（DrugCode、DrugName、InputCode、DrugKind、…），返回 DrugId
        /// </summary>
        public string AddDrugDictionary(string paramXml, string userSysId)
        {
            // AddDrug rejects a blank DrugName before inserting and returns the generated key.
            return Run(userSysId, () => Answer(true, "", Node("DrugId", AddDrug(Root(paramXml)))));
        }

        /// <summary>
        /// 新建药品规格：paramXml 为 DRUG_SPEC 的字段（DrugId、DrugSpec、MeasureUnitName、AmountPerPackage、RetailPrice、…），返回 DrugSpecId
        /// </summary>
        public string AddDrugDictionaryReSpec(string paramXml, string userSysId)
        {
            return Run(userSysId, () => Answer(true, "", Node("DrugSpecId", AddSpec(Root(paramXml)))));
        }

        /// <summary>
        /// 一并新建药品与其规格：&lt;root&gt;&lt;Drug&gt;…&lt;/Drug&gt;&lt;DrugSpec&gt;…&lt;/DrugSpec&gt;&lt;/root&gt;，返回两者的ID
        /// </summary>
        public string AddDrugDictionaryReCIS(string paramXml, string userSysId)
        {
            return Run(userSysId, () =>
            {
                XmlNode root = Root(paramXml);
                // Both sections are required, because the spec can only be created once the drug
                // id exists.
                XmlNode drug = root.SelectSingleNode("Drug"), spec = root.SelectSingleNode("DrugSpec");
                if (drug == null || spec == null)
                {
                    throw new ExecptionCustom("缺少 Drug 或 DrugSpec！");
                }
                // The drug insert and the spec insert run inside one InTransfer call.
                return InTransfer(() =>
                {
                    string drugId = AddDrug(drug);
                    // The new DrugId is appended as a child of the DrugSpec node so that AddSpec
                    // reads it through Text and checks it against the drug table, just as it would
                    // check a caller-supplied id.
                    XmlElement id = spec.OwnerDocument.CreateElement("DrugId");
                    id.InnerText = drugId;
                    spec.AppendChild(id);
                    return Answer(true, "", Node("DrugId", drugId) + Node("DrugSpecId", AddSpec(spec)));
                });
            });
        }

        /// <summary>
        /// 改药品：paramXml 为 DrugId 与要改的 DRUG 字段
        /// </summary>
        public string UpdateDrugDictionary(string paramXml, string userSysId)
        {
            // This is always edit mode. An empty DrugId, or an update that reports no row, throws
            // and comes back as a False answer.
            return Run(userSysId, () => Answer(true, "", Node("DrugId", Save("DRUG", "DrugId", Root(paramXml), "edit"))));
        }

        /// <summary>
        /// 生产厂家：pagetype 为 add 时新增（FirmName、InputCode），为 edit 时按 FirmId 修改；返回 FirmId
        /// </summary>
        public string AddNewFirms(string paramXml, string pagetype, string userSysId)
        {
            // Save rejects any pagetype other than add or edit.
            return Run(userSysId, () => Answer(true, "", Node("FirmId", Save("FIRM", "FirmId", Root(paramXml), pagetype))));
        }

        /// <summary>
        /// 产地：pagetype 为 add 时新增（ProducAreaName、InputCode），为 edit 时按 ProducAreaId 修改；返回 ProducAreaId
        /// </summary>
        public string AddNewProducts(string paramXml, string pagetype, string userSysId)
        {
            return Run(userSysId, () => Answer(true, "", Node("ProducAreaId", Save("PRODUC_AREA", "ProducAreaId", Root(paramXml), pagetype))));
        }

        /// <summary>
        /// 模拟入库：Item（DrugSpecId、PackageUnitId、BatchNo、ExpireDate、PurchasePrice、Quantity）加到科室 deptId 的库存与药剂部虚库存上
        /// </summary>
        public string AddParamInPharmacyInventory(string paramXml, string userSysId, string deptId)
        {
            // Sign +1 adds the Item quantities, and true includes the pharmacy department's
            // virtual stock.
            return Run(userSysId, () => Stock(deptId, paramXml, 1, true));
        }

        /// <summary>
        /// 模拟出库：从科室 deptId 的库存（先进先出）与药剂部虚库存减去 Item 的数量
        /// </summary>
        public string ReduceParamInPharmacyInventory(string paramXml, string userSysId, string deptId)
        {
            return Run(userSysId, () => Stock(deptId, paramXml, -1, true));
        }

        /// <summary>
        /// 模拟出库（LIS 用）：科室取 paramXml 的 DeptId，只减科室库存，不减药剂部虚库存
        /// </summary>
        public string ReduceParamInPharmacyInventoryForLis(string paramXml)
        {
            return Run(null, () =>
            {
                // No Login happens here. A fresh context is built with only DeptId taken from the
                // request, so this call carries no operator.
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow()) { DeptId = Text(Root(paramXml), "DeptId") };
                // Passing false leaves the virtual stock untouched, and -1 reduces the department
                // stock.
                return Stock(hisDataObj.DeptId, paramXml, -1, false);
            });
        }

        /// <summary>
        /// 保存出库单：strMain 为 DeptIn、DeptOut（空为当前科室）、OutClassId、Mark、IsRefund，strDetail 每个 Item 为 StockId、DrugSpecId、Quantity、DetailMemo；
        /// 返回出库单ID，失败时返回原因
        /// </summary>
        public string AddOutStorgeBill(string strMain, string strDetail, string userSysId)
        {
            // Unlike the Run-based methods, the result is bare text rather than the root envelope:
            // the new bill id on success, otherwise the message. Only ExecptionCustom is caught
            // here, so bad XML or number formats leave the method as exceptions.
            try
            {
                Login(userSysId);
                ParamStockRemvoalBillSave param = ModelXml.FromXML<ParamStockRemvoalBillSave>(Root(strMain));
                // An empty DeptOut falls back to the operator's department set by Login.
                param.DeptOut = string.IsNullOrEmpty(param.DeptOut) ? hisDataObj.DeptId : param.DeptOut;
                param.Details = Root(strDetail).SelectNodes("Item").Cast<XmlNode>().Select(ModelXml.FromXML<ParamStockRemvoalDetail>).ToList();
                DepartmentType deptType = new FaceStorage(hisDataObj).QueryOutStorageDept(param.DeptOut);
                decimal id = -1;
                // The third argument depends on the department type of DeptOut. id stays -1 unless
                // the save assigns one, and that is how success is told apart from failure.
                string message = new FaceStockRemoval(hisDataObj).SaveOutStorgeBill2(param, deptType, deptType == DepartmentType.Storage ? 10 : 0, ref id);
                return id > 0 ? id.ToString("G0") : message;
            }
            catch (ExecptionCustom ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 出库单（逗号相隔）由出库科室（操作员科室）记账
        /// </summary>
        public string BillTally(string strOutMainIds, string userSysId)
        {
            return Run(userSysId, () =>
            {
                FaceStockRemoval removal = new FaceStockRemoval(hisDataObj);
                // Each id is tallied on its own, in list order, as an Other-type department, and
                // only messages other than 记账成功 are kept. For ids 5,6 where 6 fails, the answer is
                // False with 6's message.
                List<string> failed = Ids(strOutMainIds, ',').Select(id => removal.TallyBill(id, DepartmentType.Other, -1, null, null)).Where(m => m != "记账成功").ToList();
                // Empty input tallies nothing and returns True with an empty message.
                return Answer(failed.Count == 0, string.Join("；", failed));
            });
        }

        /// <summary>
        /// 库存足够的药房：drugspecidsquantys 为 “规格ID:数量” 逗号相隔，返回每种都有足量库存的药房 Dept（DEPT_ID、DEPT_NAME）
        /// </summary>
        public string GetCloundPharmacyDepts(string drugspecidsquantys)
        {
            return Run(null, () =>
            {
                IDrugStockDAL stockDAL = GetDALInstance<IDrugStockDAL>();
                DataTable depts = null;
                // This builds the intersection of departments. The first pair's result table
                // becomes depts, and each later pair removes rows whose DEPT_ID is missing from
                // its own result. For example, "101:5,102:2" with holders {A,B,C} and then {B,D}
                // leaves only B.
                foreach (string pair in drugspecidsquantys.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = pair.Split(':');
                    decimal spec, quantity;
                    // A pair must be exactly two decimals around one colon. "101" or "101:x" ends
                    // the call with a False answer that names the pair.
                    if (parts.Length != 2 || !decimal.TryParse(parts[0], out spec) || !decimal.TryParse(parts[1], out quantity))
                    {
                        throw new ExecptionCustom("“" + pair + "” 不是 规格ID:数量！");
                    }
                    DataTable holding = stockDAL.SelectPharmacyHolding(spec, quantity).Tables[0];
                    HashSet<string> ids = new HashSet<string>(holding.Rows.Cast<DataRow>().Select(r => r["DEPT_ID"].ToString()));
                    depts = depts ?? holding;
                    // The rows to remove are copied to a list first, because a DataRowCollection
                    // cannot change while it is being enumerated.
                    foreach (DataRow row in depts.Rows.Cast<DataRow>().Where(r => !ids.Contains(r["DEPT_ID"].ToString())).ToList())
                    {
                        depts.Rows.Remove(row);
                    }
                }
                // depts is null only when the input had no pairs. An intersection that ends empty
                // still returns True, with no Dept elements.
                return Answer(depts != null, depts == null ? "没有药品！" : "", depts == null ? "" : Rows(depts, "Dept"));
            });
        }

        /// <summary>
        /// 为有库存却没有价格的药品规格建价格（收费项目），返回建的条数
        /// </summary>
        public string AddDrugDictionaryBatch(string userSysId)
        {
            // The number of price rows created is returned as text in Count.
            return Run(userSysId, () => Answer(true, "", Node("Count", GetDALInstance<IDrugPriceDAL>().InsertDrugPriceForStock().ToString())));
        }

        /// <summary>
        /// 调价：Item 为 DrugPriceId、Price；记下原价、新价与科室 deptId 当时的库存
        /// </summary>
        public string AdjustPharmacyDrugPrice(string paramXml, string userSysId, string deptId)
        {
            return Run(userSysId, () => InTransfer(() =>
            {
                IDrugPriceDAL priceDAL = GetDALInstance<IDrugPriceDAL>();
                // All items are handled inside one InTransfer call. A failing item stops the loop,
                // and its exception reaches Run.
                foreach (XmlNode item in Root(paramXml).SelectNodes("Item"))
                {
                    // A missing DrugPriceId or Price reads as empty text, so Convert.ToDecimal
                    // throws FormatException and Run returns False.
                    decimal priceId = Convert.ToDecimal(Text(item, "DrugPriceId")), newPrice = Convert.ToDecimal(Text(item, "Price"));
                    DrugPrice price = priceDAL.GetDrugPriceById(priceId);
                    if (price == null || newPrice < 0)
                    {
                        throw new ExecptionCustom("药品价格 " + priceId.ToString("G0") + " 不存在或新价小于 0！");
                    }
                    // The stock recorded is the sum over the department's batches of this spec in
                    // the same package unit as the price row; batches in other units are ignored.
                    decimal stock = GetDALInstance<IDrugStockDAL>().SelectPharmacyDrugStock(deptId, price.DrugSpecId).Where(s => s.PackageUnitId == price.PackageUnitId).Sum(s => s.Quantity);
                    // The old price comes from the row read before UpdateDrugPrice, so the adjust
                    // record keeps both the old and the new value.
                    priceDAL.InsertDrugPriceAdjust(priceId, deptId, price.Price, newPrice, stock, hisDataObj.UserSysId, hisDataObj.DateTimeNow);
                    priceDAL.UpdateDrugPrice(priceId, newPrice);
                }
                return Answer(true, "");
            }));
        }

        /// <summary>
        /// 审核入库单：status 2 通过，1 拒绝
        /// </summary>
        public string BillAudit(string id, int status, string userSysId)
        {
            return Run(userSysId, () =>
            {
                // id must be numeric. status is passed straight through, and an empty message
                // means the audit was recorded.
                string message = new FaceStorage(hisDataObj).AuditInStorageBill(Convert.ToDecimal(id), status);
                return Answer(message == "", message);
            });
        }

        public string GetStockRemovalBillMainInfo(decimal id)
        {
            // Neither Run nor Login is used. The bill's XML from ToXML is appended unescaped after
            // MessageRes.
            OutStorageMain bill = GetDALInstance<IOutStorageDAL>().SelectOutStorageMain(id);
            return bill == null ? Answer(false, "出库单 " + id.ToString("G0") + " 不存在！") : Answer(true, "", bill.ToXML().DocumentElement.OuterXml);
        }

        /// <summary>
        /// 院外药品退库：xml 的 Item 为本科室库存 StockId、Quantity。flag 0（药剂科）：出一张退库出库单退回 StorageDeptId 并记账；
        /// flag 1（药库）：记一张负数量的外来药入库单（FirmId 为供货单位）退给厂家，Due 为应退的进价金额
        /// </summary>
        public string DrugStockinfoOutside(string xml, string flag, string userSysId)
        {
            return Run(userSysId, () =>
            {
                XmlNode root = Root(xml);
                IDrugStockDAL stockDAL = GetDALInstance<IDrugStockDAL>();
                List<KeyValuePair<PharmacyDrugStock, decimal>> items = new List<KeyValuePair<PharmacyDrugStock, decimal>>();
                // Every item is checked before anything is written. The stock row must exist and
                // belong to the operator's department, or the whole call fails.
                foreach (XmlNode item in root.SelectNodes("Item"))
                {
                    PharmacyDrugStock stock = stockDAL.SelectDrugStockById(Convert.ToDecimal(Text(item, "StockId")));
                    if (stock == null || stock.DeptId != hisDataObj.DeptId)
                    {
                        throw new ExecptionCustom("本科室没有库存 " + Text(item, "StockId") + "！");
                    }
                    items.Add(new KeyValuePair<PharmacyDrugStock, decimal>(stock, Convert.ToDecimal(Text(item, "Quantity"))));
                }
                if (flag == "0")
                {
                    // With flag 0, a refund outbound bill goes from the operator's department to
                    // StorageDeptId, with one detail per stock row.
                    ParamStockRemvoalBillSave bill = new ParamStockRemvoalBillSave
                    {
                        DeptOut = hisDataObj.DeptId, DeptIn = Text(root, "StorageDeptId"), Mark = "院外药品退库", IsRefund = true,
                        Details = items.Select(i => new ParamStockRemvoalDetail { StockId = i.Key.Id, DrugSpecId = i.Key.DrugStockIdSpec, Quantity = i.Value, DetailMemo = "" }).ToList()
                    };
                    decimal id = -1;
                    FaceStockRemoval removal = new FaceStockRemoval(hisDataObj);
                    string message = removal.SaveOutStorgeBill2(bill, DepartmentType.Pharmacy, 0, ref id);
                    // The bill is tallied only if saving produced an id. Otherwise the save
                    // message is returned and OutStorageMainId is empty.
                    message = id > 0 ? removal.TallyBill(id, DepartmentType.Pharmacy, 0, null, null) : message;
                    return Answer(message == "记账成功", message, Node("OutStorageMainId", id > 0 ? id.ToString("G0") : ""));
                }
                if (flag == "1")
                {
                    // With flag 1, the detail columns use the same names as the AddNewDrug detail
                    // fields, including the PurchasePirce spelling.
                    DataTable details = new DataTable("Item");
                    foreach (string column in new[] { "DrugSpecId", "PackageUnitId", "BatchNo", "Quantity", "PurchasePirce" })
                    {
                        details.Columns.Add(column);
                    }
                    // Quantities are negated, so returning 4 units writes -4 on the inbound bill.
                    // Spec, unit, batch and price come from the stock row.
                    items.ForEach(i => details.Rows.Add(i.Key.DrugStockIdSpec, i.Key.PackageUnitId, i.Key.BatchNo, -i.Value, i.Key.PurchasePrice));
                    // A missing FirmId reads as empty text, and Convert.ToInt32 then throws
                    // FormatException, which becomes a False answer.
                    ParamInStorage param = new ParamInStorage
                    {
                        InStorageMainModel = new InStorageMain { InStorageClassId = 10, FirmId = Convert.ToInt32(Text(root, "FirmId")), Memo = "院外药品退库" },
                        InStorageDetailTable = details
                    };
                    FaceStorage storage = new FaceStorage(hisDataObj);
                    string message = storage.SaveInStorageBill(param);
                    // Tallying follows only a save that returned an empty message, using
                    // outClassId 0 and an empty department id. Due is read from the model
                    // afterwards.
                    message = message == "" ? storage.TallyInStorageToDrugStore(new[] { param.InStorageMainModel.InStorageId }, 0, "") : message;
                    return Answer(message == "记账成功", message, Node("InStorageId", param.InStorageMainModel.InStorageId.ToString("G0"))
                        + Node("Due", param.InStorageMainModel.Due.ToString("G0")));
                }
                // Any flag other than "0" or "1" ends here.
                throw new ExecptionCustom("flag 只能为 0（药剂科）或 1（药库）！");
            });
        }

        /// <summary>
        /// 新建药品，返回 DrugId
        /// </summary>
        private string AddDrug(XmlNode fields)
        {
            // A DrugName that is empty after trimming is rejected before any insert.
            if (Text(fields, "DrugName") == "")
            {
                throw new ExecptionCustom("药品名称不能为空！");
            }
            return GetDALInstance<IDrugDAL>().InsertRecord("DRUG", fields).ToString("G0");
        }

        /// <summary>
        /// 新建药品规格（DrugId 须为已有药品），返回 DrugSpecId
        /// </summary>
        private string AddSpec(XmlNode fields)
        {
            decimal drugId;
            // DrugId must parse as a decimal and match a row in the drug table. An empty or
            // unknown DrugId throws before the spec is inserted.
            if (!decimal.TryParse(Text(fields, "DrugId"), out drugId) || GetDALInstance<IDrugDictCloudVsLocalDAL>().SelectDrugTableInfo(drugId).Tables[0].Rows.Count == 0)
            {
                throw new ExecptionCustom("药品 " + Text(fields, "DrugId") + " 不存在！");
            }
            return GetDALInstance<IDrugDAL>().InsertRecord("DRUG_SPEC", fields).ToString("G0");
        }

        /// <summary>
        /// 字典表一行：pagetype 为 add 时新增，为 edit 时按主键（key 为属性名）修改；返回主键值
        /// </summary>
        private string Save(string table, string key, XmlNode fields, string pagetype)
        {
            IDrugDAL drugDAL = GetDALInstance<IDrugDAL>();
            if (pagetype == "add")
            {
                // In add mode any key value in the fields is ignored, and the generated key is
                // returned.
                return drugDAL.InsertRecord(table, fields).ToString("G0");
            }
            // Edit mode needs a non-empty key and a true result from UpdateRecord. key is a
            // property name, which ColumnName turns into the column used for matching.
            if (pagetype == "edit" && Text(fields, key) != "" && drugDAL.UpdateRecord(table, ZYHISDAL.AbstractDAL.ColumnName(key), fields))
            {
                return Text(fields, key);
            }
            // For example, pagetype "del" gives the pagetype message, while edit with FirmId 7
            // that matches nothing gives "FIRM 没有 FirmId 为 7 的行！".
            throw new ExecptionCustom(pagetype == "edit" ? table + " 没有 " + key + " 为 " + Text(fields, key) + " 的行！" : "pagetype 只能为 add 或 edit！");
        }

        private string Stock(string deptId, string paramXml, int sign, bool withVirtual)
        {
            // An empty message from ChangeStock means success.
            string message = new FaceStorage(hisDataObj).ChangeStock(deptId, Items(paramXml), sign, withVirtual);
            return Answer(message == "", message);
        }

        /// <summary>
        /// 取操作员（userSysId 不空时）建上下文后执行；业务规则不满足、输入不对时返回失败与原因
        /// </summary>
        private string Run(string userSysId, Func<string> work)
        {
            try
            {
                // null skips Login and keeps the current hisDataObj. An empty string still
                // triggers a user lookup.
                if (userSysId != null)
                {
                    Login(userSysId);
                }
                return work();
            }
            catch (Exception ex) when (ex is ExecptionCustom || ex is FormatException || ex is XmlException || ex is InvalidCastException)
            {
                return Answer(false, ex.Message);
            }
        }

        private void Login(string userSysId)
        {
            // The user is looked up with the context current before this call. Only afterwards is
            // hisDataObj replaced with a new one built from that user, overwriting whatever an
            // earlier call left.
            SystemUser user = new SystemUserBL(hisDataObj).GetSystemUserById(userSysId);
            if (user == null)
            {
                throw new ExecptionCustom("操作员 " + userSysId + " 不存在！");
            }
            hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            hisDataObj.DeptId = user.DeptId;
            hisDataObj.UserSysId = user.UserSysId;
            hisDataObj.HospitalId = user.HospitalId;
            hisDataObj.SystemUser = user;
        }

        private static XmlNode Root(string xml)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs or entities referenced by the input are not fetched.
            // Malformed text makes LoadXml throw XmlException, which Run turns into a False
            // answer.
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        private static string Text(XmlNode node, string name)
        {
            XmlNode child = node.SelectSingleNode(name);
            // A missing child reads as an empty string, and present values are trimmed.
            return child == null ? "" : child.InnerText.Trim();
        }

        /// <summary>
        /// root 下每个 Item 一行，子节点名为列
        /// </summary>
        private static DataTable Items(string xml)
        {
            DataTable table = new DataTable("Item");
            foreach (XmlNode item in Root(xml).SelectNodes("Item"))
            {
                DataRow row = table.NewRow();
                // A column is created the first time a field name appears, so items may differ.
                // Items <A/><B/> then <A/><C/> give columns A, B and C, with C unset on the first
                // row. All columns are string-typed.
                foreach (XmlElement field in item.ChildNodes.OfType<XmlElement>())
                {
                    if (!table.Columns.Contains(field.Name))
                    {
                        table.Columns.Add(field.Name);
                    }
                    row[field.Name] = field.InnerText;
                }
                table.Rows.Add(row);
            }
            return table;
        }

        private static IList<decimal> Ids(string ids, char separator)
        {
            // Empty pieces are dropped, and each remaining piece must convert to decimal.
            return ids.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries).Select(Convert.ToDecimal).ToList();
        }

        private static DataTable Named(DataSet ds, string name)
        {
            DataTable table = ds.Tables[0];
            // The first table is renamed in place, because a DataTable needs a name to be
            // XML-serialized.
            table.TableName = name;
            return table;
        }

        private static string Node(string name, string value)
        {
            // Escape replaces <, >, &, quotes and apostrophes, and a null value yields an empty
            // element. The element name itself is not escaped.
            return "<" + name + ">" + SecurityElement.Escape(value) + "</" + name + ">";
        }

        /// <summary>
        /// 表的每行一个 name 节点，列为子节点
        /// </summary>
        private static string Rows(DataTable table, string name)
        {
            StringBuilder sb = new StringBuilder();
            foreach (DataRow row in table.Rows)
            {
                sb.Append("<" + name + ">");
                foreach (DataColumn column in table.Columns)
                {
                    // A DBNull cell converts to an empty string, giving an empty element.
                    sb.Append(Node(column.ColumnName, Convert.ToString(row[column])));
                }
                sb.Append("</" + name + ">");
            }
            return sb.ToString();
        }

        private static string Answer(bool ok, string message, string extra = "")
        {
            // message is escaped, but extra is inserted as is, because callers build it from Node,
            // Rows or a document's OuterXml.
            return "<root><IsSucce>" + (ok ? "True" : "False") + "</IsSucce>" + Node("MessageRes", message) + extra + "</root>";
        }
    }
}

/*
 * Tests the storage and pharmacy stock service. It covers stock-in bills with their audit and
 * tally, lookup lists, inventory queries, edits to the drug, spec, firm and area dictionaries, and
 * direct stock additions and reductions. It also covers out-storage bills, price adjustment, the
 * search for pharmacies holding several drugs, batch pricing, and returns to storage or to the
 * firm. Most operations answer XML with IsSucce and MessageRes, read through X, Ok and Fails, and
 * Items wraps item fragments in a root. The constructor adds to the DrugDatabase data drugs,
 * specs, a firm, an area and users, with U2 working in storage S01.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;
using Service = HISWebService.Drug.InStorage;

namespace HISWebService.Tests.Drug
{
    public class InStorageTests : DrugDatabase
    {
        /// <summary>
        /// 药品 10 阿莫西林（规格 100、300）、20 布洛芬（规格 200）；厂家 3、产地 5；药库管理员 U2 在 S01
        /// </summary>
        public InStorageTests()
        {
            Exec("INSERT INTO DRUG (DRUG_ID, DRUG_CODE, DRUG_NAME, INPUT_CODE) VALUES (10, 'A1', '阿莫西林胶囊', 'AMXL'), (20, 'B1', '布洛芬片', 'BLF')");
            // Spec 300 belongs to drug 10 but has no DRUG_PRICE row, which the batch pricing test
            // depends on; its retail price of 20 becomes that price.
            Exec("INSERT INTO DRUG_SPEC (DRUG_SPEC_ID, DRUG_ID, DRUG_SPEC, MEASURE_UNIT_NAME, RETAIL_PRICE) VALUES (100, 10, '0.25g*24', '盒', 12.5), (200, 20, '0.1g*20', '盒', 3), (300, 10, '0.5g*12', '盒', 20)");
            Exec("INSERT INTO FIRM (FIRM_ID, FIRM_NAME, INPUT_CODE) VALUES (3, '白云山制药', 'BYS')");
            Exec("INSERT INTO PRODUC_AREA (PRODUC_AREA_ID, PRODUC_AREA_NAME, INPUT_CODE) VALUES (5, '广州', 'GZ')");
            Exec("INSERT INTO USERS (USER_ID, USER_CODE, UESR_NAME, INPUT_CODE) VALUES ('U1', '001', '张药师', 'ZYS'), ('U2', '002', '李库管', 'LKG')");
            // U2 belongs to S01 in H1, so bills made by U2 belong to S01 and U2 is found only for
            // hospital H1.
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('U2', 'U2', 'S01', 'H1')");
        }

        private static XElement X(string answer)
        {
            return XElement.Parse(answer);
        }

        private static void Ok(XElement answer)
        {
            // The service's MessageRes is passed as the failure text, so a failed operation
            // reports its own reason.
            Assert.True((string)answer.Element("IsSucce") == "True", (string)answer.Element("MessageRes"));
        }

        private static void Fails(string message, string answer)
        {
            Assert.Equal("False", (string)X(answer).Element("IsSucce"));
            // Takes the raw answer string and requires both the False flag and the exact message.
            Assert.Equal(message, (string)X(answer).Element("MessageRes"));
        }

        private static string Items(params string[] items)
        {
            // Items("a", "b") gives <root><Item>a</Item><Item>b</Item></root>, and no arguments
            // give an empty root. Substring(6) later drops the leading "<root>" (6 characters) so
            // the items can follow another element inside the caller's own root.
            return "<root>" + string.Concat(items.Select(i => "<Item>" + i + "</Item>")) + "</root>";
        }

        /// <summary>
        /// U2 在药库建一张入库单：阿莫西林 N1 批 10 盒进价 5，布洛芬 4 盒进价 2
        /// </summary>
        private static string NewBill()
        {
            // The arguments are the bill header, its items and the operator. The ibuprofen item
            // has no expiry date, so that field can be left out.
            XElement answer = X(new Service().AddNewDrug("<root><FirmId>3</FirmId><InStorageClassId>1</InStorageClassId></root>",
                Items("<DrugSpecId>100</DrugSpecId><PackageUnitId>1</PackageUnitId><BatchNo>N1</BatchNo><ExpireDate>2027-01-31</ExpireDate><Quantity>10</Quantity><PurchasePirce>5</PurchasePirce>",
                    "<DrugSpecId>200</DrugSpecId><PackageUnitId>1</PackageUnitId><BatchNo>N2</BatchNo><Quantity>4</Quantity><PurchasePirce>2</PurchasePirce>"), "U2"));
            Ok(answer);
            return (string)answer.Element("InStorageId");
        }

        [Fact]
        public void AddNewDrugSavesTheBillAndTallyPutsItIntoTheStorageStock()
        {
            string id = NewBill();

            // Due is 10 × 5 + 4 × 2 = 58. The bill belongs to U2's S01 and is not yet tallied, and
            // saving it adds no stock.
            Assert.Equal(58m, Scalar("SELECT DUE FROM IN_STORAGE_MAIN WHERE IN_STORAGE_ID = @p0 AND DEPT_ID = 'S01' AND IS_TALLY = 0", id));
            Assert.Equal(0, Rows("SELECT * FROM PHARMACY_DRUG_STOCK WHERE DEPT_ID = 'S01'").Count);

            // The tally puts the bill into stock; its arguments are bill id, operator, 0 and
            // department S01.
            Ok(X(new Service().TallyInStorageToDrugStore(id, "U2", 0, "S01")));

            // The new stock row keeps the bill's spec, batch and purchase price, and DRUG_STOCK's
            // virtual stock for drug 10 in S01 rises by the same 10.
            Assert.Equal(10m, Scalar("SELECT QUANTITY FROM PHARMACY_DRUG_STOCK WHERE DEPT_ID = 'S01' AND DRUG_STOCK_ID_SPEC = 100 AND BATCH_NO = 'N1' AND PURCHASE_PRICE = 5"));
            Assert.Equal(10m, Scalar("SELECT STOCK_VIRTUAL FROM DRUG_STOCK WHERE DEPT_ID = 'S01' AND DRUG_ID = 10"));
            Assert.Equal("U2", Rows("SELECT TALLY_OPERATOR_ID FROM IN_STORAGE_MAIN WHERE IS_TALLY = 1")[0][0]);
            // A tallied bill cannot be tallied again, and the message treats it the same as a
            // missing bill.
            Fails("入库单 " + id + " 不存在或已记账！", new Service().TallyInStorageToDrugStore(id, "U2", 0, ""));
            // An unknown spec and an unknown operator are each rejected by name.
            Fails("药品规格 999 不存在！", new Service().AddNewDrug("<root/>", Items("<DrugSpecId>999</DrugSpecId><Quantity>1</Quantity>"), "U2"));
            Fails("操作员 U9 不存在！", new Service().AddNewDrug("<root/>", Items("<DrugSpecId>100</DrugSpecId><Quantity>1</Quantity>"), "U9"));
        }

        [Fact]
        public void BillAuditRejectionStopsTheTally()
        {
            string id = NewBill();

            // Only audit states 1 (reject) and 2 (pass) are accepted.
            Fails("审核状态只能为 1（拒绝）或 2（通过）！", new Service().BillAudit(id, 3, "U2"));
            Ok(X(new Service().BillAudit(id, 1, "U2")));
            // Once audited, a bill cannot be audited again, and a rejected bill cannot be tallied,
            // so S01 keeps no stock.
            Fails("入库单 " + id + " 不存在、已记账或已审核！", new Service().BillAudit(id, 2, "U2"));
            Fails("入库单 " + id + " 审核未通过！", new Service().TallyInStorageToDrugStore(id, "U2", 0, ""));
            Assert.Equal(0, Rows("SELECT * FROM PHARMACY_DRUG_STOCK WHERE DEPT_ID = 'S01'").Count);
        }

        [Fact]
        public void TheListsFilterByInputCodeOrName()
        {
            // Firms match on an input-code prefix (BY), while the area matches on a name prefix
            // (the first character of its name).
            Assert.Equal("白云山制药", new Service().getFirmsByCode("BY").Rows[0]["FIRM_NAME"]);
            Assert.Equal(0, new Service().getFirmsByCode("ZZ").Rows.Count);
            Assert.Equal("广州", new Service().getProducAreasByCode("广").Rows[0]["PRODUC_AREA_NAME"]);
            // Input code AM finds drug 10 and returns both of its specs, 100 and 300, in that
            // order.
            Assert.Equal(new[] { "100", "300" }, new Service().getDrugsInStoragByCode("AM").Rows.Cast<System.Data.DataRow>().Select(r => r["DRUG_SPEC_ID"].ToString()));
            // Users are also filtered by hospital, so the same input code finds U2 in H1 and
            // nothing in H2.
            Assert.Equal("U2", new Service().getUsersCode("LK", "H1").Rows.Cast<System.Data.DataRow>().Single()["USER_SYS_ID"]);
            Assert.Equal(0, new Service().getUsersCode("LK", "H2").Rows.Count);
        }

        [Fact]
        public void GetInventoryGivesTheBatchesOfTheDrugsInTheDepts()
        {
            // Two S01 rows without batch numbers are added, so four stock rows exist in all.
            Exec("INSERT INTO PHARMACY_DRUG_STOCK (DEPT_ID, DRUG_STOCK_ID_SPEC, PACKAGE_UNIT_ID, QUANTITY) VALUES ('S01', 100, 1, 40), ('S01', 200, 1, 7)");

            XElement answer = X(new Service().getInventory("<root><DrugSpecIds>100</DrugSpecIds><DeptIds>P01,S01</DeptIds></root>"));

            // Spec 100 in P01 and S01 gives the two P01 batches (3, 10) and then S01's 40.
            Assert.Equal(new[] { "3", "10", "40" }, answer.Elements("Item").Select(i => (string)i.Element("QUANTITY")));
            // Empty spec and department lists apply no filter, so all four rows return.
            Assert.Equal(4, X(new Service().getInventory("<root><DrugSpecIds></DrugSpecIds><DeptIds></DeptIds></root>")).Elements("Item").Count());
        }

        [Fact]
        public void TheDrugDictionaryOperationsAddAndChangeDrugsAndSpecs()
        {
            // AddDrugDictionary returns the new DrugId, which ReSpec uses to attach a spec.
            string drugId = (string)X(new Service().AddDrugDictionary("<root><DrugCode>C1</DrugCode><DrugName>头孢克肟</DrugName><InputCode>TBKW</InputCode></root>", "U2")).Element("DrugId");
            string specId = (string)X(new Service().AddDrugDictionaryReSpec("<root><DrugId>" + drugId + "</DrugId><DrugSpec>0.1g*6</DrugSpec></root>", "U2")).Element("DrugSpecId");
            // ReCIS creates a drug and a spec in one call and links the spec to the new drug, as
            // the join at the later check shows.
            XElement both = X(new Service().AddDrugDictionaryReCIS("<root><Drug><DrugName>维C</DrugName></Drug><DrugSpec><DrugSpec>0.1g*100</DrugSpec></DrugSpec></root>", "U2"));
            // The update changes only the fields it is given; the input code TBKW survives the
            // rename.
            Ok(X(new Service().UpdateDrugDictionary("<root><DrugId>" + drugId + "</DrugId><DrugName>头孢克肟片</DrugName></root>", "U2")));

            Assert.Equal("头孢克肟片", Rows("SELECT DRUG_NAME FROM DRUG WHERE DRUG_ID = @p0 AND INPUT_CODE = 'TBKW'", drugId)[0][0]);
            Assert.Equal("0.1g*6", Rows("SELECT DRUG_SPEC FROM DRUG_SPEC WHERE DRUG_SPEC_ID = @p0 AND DRUG_ID = @p1", specId, drugId)[0][0]);
            Assert.Equal("维C", Rows("SELECT D.DRUG_NAME FROM DRUG_SPEC S JOIN DRUG D ON D.DRUG_ID = S.DRUG_ID WHERE S.DRUG_SPEC_ID = @p0", (string)both.Element("DrugSpecId"))[0][0]);
            Fails("药品名称不能为空！", new Service().AddDrugDictionary("<root><DrugCode>C2</DrugCode></root>", "U2"));
            Fails("药品 99 不存在！", new Service().AddDrugDictionaryReSpec("<root><DrugId>99</DrugId></root>", "U2"));
            // A spec naming a missing drug fails the whole ReCIS call, and no drug named X is left
            // behind.
            Fails("药品 99 不存在！", new Service().AddDrugDictionaryReCIS("<root><Drug><DrugName>X</DrugName></Drug><DrugSpec><DrugId>99</DrugId></DrugSpec></root>", "U2"));
            Assert.Equal(0, Rows("SELECT * FROM DRUG WHERE DRUG_NAME = 'X'").Count);
            Fails("DRUG 没有 DrugId 为 99 的行！", new Service().UpdateDrugDictionary("<root><DrugId>99</DrugId><DrugName>Y</DrugName></root>", "U2"));
            // A field name with a hyphen is rejected, and the message names the field.
            Fails("字段名 Drug-Name 不对！", new Service().AddDrugDictionary("<root><DrugName>Z</DrugName><Drug-Name>Z</Drug-Name></root>", "U2"));
        }

        [Fact]
        public void AddNewFirmsAndProductsAddOrEditByPageType()
        {
            // With page type add, a new firm id is returned. An edit then renames the firm by id
            // and keeps its input code HR.
            string firmId = (string)X(new Service().AddNewFirms("<root><FirmName>华润</FirmName><InputCode>HR</InputCode></root>", "add", "U2")).Element("FirmId");
            Ok(X(new Service().AddNewFirms("<root><FirmId>" + firmId + "</FirmId><FirmName>华润三九</FirmName></root>", "edit", "U2")));
            // An edit renames area 5, and an add creates a new area whose id is returned.
            Ok(X(new Service().AddNewProducts("<root><ProducAreaId>5</ProducAreaId><ProducAreaName>广东广州</ProducAreaName></root>", "edit", "U2")));
            string areaId = (string)X(new Service().AddNewProducts("<root><ProducAreaName>北京</ProducAreaName></root>", "add", "U2")).Element("ProducAreaId");

            Assert.Equal("华润三九", Rows("SELECT FIRM_NAME FROM FIRM WHERE FIRM_ID = @p0 AND INPUT_CODE = 'HR'", firmId)[0][0]);
            Assert.Equal(new[] { "广东广州", "北京" }, Rows("SELECT PRODUC_AREA_NAME FROM PRODUC_AREA WHERE PRODUC_AREA_ID IN (5, @p0) ORDER BY PRODUC_AREA_ID", areaId)
                .Cast<System.Data.DataRow>().Select(r => r[0]));
            // Any page type other than add or edit is rejected.
            Fails("pagetype 只能为 add 或 edit！", new Service().AddNewFirms("<root><FirmName>X</FirmName></root>", "new", "U2"));
        }

        [Fact]
        public void ThePharmacyInventoryOperationsChangeTheStockAndTheVirtualStock()
        {
            // Five boxes go into P01 as a new batch B3. P01 had no DRUG_STOCK row for drug 10, so
            // its virtual stock becomes 5 rather than 5 plus the seeded 13.
            Ok(X(new Service().AddParamInPharmacyInventory(Items("<DrugSpecId>100</DrugSpecId><PackageUnitId>1</PackageUnitId><BatchNo>B3</BatchNo><Quantity>5</Quantity>"), "U1", "P01")));
            Assert.Equal(5m, Scalar("SELECT QUANTITY FROM PHARMACY_DRUG_STOCK WHERE DEPT_ID = 'P01' AND BATCH_NO = 'B3'"));
            Assert.Equal(5m, Scalar("SELECT STOCK_VIRTUAL FROM DRUG_STOCK WHERE DEPT_ID = 'P01' AND DRUG_ID = 10"));

            // Reducing 4 without a batch empties batch 11 (3) and takes 1 from batch 12 (10 to 9),
            // leaving B3 alone. Virtual stock goes from 5 to 1.
            Ok(X(new Service().ReduceParamInPharmacyInventory(Items("<DrugSpecId>100</DrugSpecId><PackageUnitId>1</PackageUnitId><Quantity>4</Quantity>"), "U1", "P01")));
            Assert.Equal(new[] { 0m, 9m }, new[] { Quantity(11), Quantity(12) });
            Assert.Equal(1m, Scalar("SELECT STOCK_VIRTUAL FROM DRUG_STOCK WHERE DEPT_ID = 'P01' AND DRUG_ID = 10"));

            // The Lis variant reads the department from the XML and reduces the named batch B3
            // from 5 to 3, but virtual stock stays at 1.
            Ok(X(new Service().ReduceParamInPharmacyInventoryForLis("<root><DeptId>P01</DeptId>" + Items("<DrugSpecId>100</DrugSpecId><PackageUnitId>1</PackageUnitId><BatchNo>B3</BatchNo><Quantity>2</Quantity>").Substring(6))));
            Assert.Equal(3m, Scalar("SELECT QUANTITY FROM PHARMACY_DRUG_STOCK WHERE DEPT_ID = 'P01' AND BATCH_NO = 'B3'"));
            Assert.Equal(1m, Scalar("SELECT STOCK_VIRTUAL FROM DRUG_STOCK WHERE DEPT_ID = 'P01' AND DRUG_ID = 10"));

            // The two items ask for 13 boxes against 9 + 3 = 12 held, so the call fails. The next
            // check shows that even the first 1-box item was not applied.
            Fails("科室 P01 药品规格 100 库存不足！", new Service().ReduceParamInPharmacyInventory(Items(
                "<DrugSpecId>100</DrugSpecId><PackageUnitId>1</PackageUnitId><Quantity>1</Quantity>", "<DrugSpecId>100</DrugSpecId><PackageUnitId>1</PackageUnitId><Quantity>12</Quantity>"), "U1", "P01"));
            Assert.Equal(12m, Quantity(12) + Scalar("SELECT QUANTITY FROM PHARMACY_DRUG_STOCK WHERE BATCH_NO = 'B3'"));
        }

        [Fact]
        public void AddOutStorgeBillSavesABillThatBillTallyMovesOut()
        {
            // On success the call returns the bare bill id, not XML; on failure it returns the
            // message text, as the later out-of-stock call shows.
            string id = new Service().AddOutStorgeBill("<root><DeptIn>W01</DeptIn><OutClassId>1</OutClassId></root>", Items("<StockId>11</StockId><DrugSpecId>100</DrugSpecId><Quantity>2</Quantity>"), "U1");

            XElement main = X(new Service().GetStockRemovalBillMainInfo(decimal.Parse(id))).Element("OutStorageMain");
            // The bill goes out from U1's P01 into W01 with class 0 and status 0 before tally.
            Assert.Equal(new[] { "P01", "W01", "0", "0" }, new[] { "DeptOut", "DeptIn", "BillClassId", "Status" }.Select(n => (string)main.Element(n)));
            // U2 belongs to S01, so U2 cannot tally a bill issued by P01.
            Fails("出库单 " + id + " 不是本科室出库的单据！", new Service().BillTally(id, "U2"));
            Ok(X(new Service().BillTally(id, "U1")));
            // The tally takes 2 boxes from batch 11 (3 to 1) and creates a 2-box stock row in W01.
            Assert.Equal(1m, Quantity(11));
            Assert.Equal(2m, Scalar("SELECT QUANTITY FROM PHARMACY_DRUG_STOCK WHERE DEPT_ID = 'W01'"));
            Assert.Equal("出库科室 P01 没有库存 99！", new Service().AddOutStorgeBill("<root><DeptIn>W01</DeptIn></root>", Items("<StockId>99</StockId><Quantity>1</Quantity>"), "U1"));
            Fails("出库单 98 不存在！", new Service().GetStockRemovalBillMainInfo(98));
        }

        [Fact]
        public void GetCloundPharmacyDeptsGivesThePharmaciesHoldingEveryDrug()
        {
            // P01 holds 13 of spec 100 and none of 200. P02 holds 20 of 100 and 1 of 200. S01
            // holds 50 of 200 only.
            Exec("INSERT INTO DEPARTMENT (DEPT_ID, DEPT_NAME, DEPT_CLASS_ID, HOSPITAL_ID) VALUES ('P02', '门诊药房', 4, 'H1')");
            Exec("INSERT INTO PHARMACY_DRUG_STOCK (DEPT_ID, DRUG_STOCK_ID_SPEC, PACKAGE_UNIT_ID, QUANTITY) VALUES ('P02', 100, 1, 20), ('P02', 200, 1, 1), ('S01', 200, 1, 50)");

            // Both P01 and P02 hold at least 5 of spec 100, and they are returned in that order.
            Assert.Equal(new[] { "P01", "P02" }, X(new Service().GetCloundPharmacyDepts("100:5")).Elements("Dept").Select(d => (string)d.Element("DEPT_ID")));
            // Requiring one box of 200 as well leaves only P02.
            Assert.Equal("门诊药房", (string)X(new Service().GetCloundPharmacyDepts("100:5,200:1")).Element("Dept").Element("DEPT_NAME"));
            // Neither pharmacy holds 25 of spec 100, so the list is empty; each entry must be
            // written as spec id, colon, quantity.
            Assert.Empty(X(new Service().GetCloundPharmacyDepts("100:25,200:1")).Elements("Dept"));
            Fails("“100-5” 不是 规格ID:数量！", new Service().GetCloundPharmacyDepts("100-5"));
        }

        [Fact]
        public void AddDrugDictionaryBatchPricesTheStockedSpecsWithoutPrice()
        {
            // Spec 300 is stocked in two departments and has no price row.
            Exec("INSERT INTO PHARMACY_DRUG_STOCK (DEPT_ID, DRUG_STOCK_ID_SPEC, PACKAGE_UNIT_ID, QUANTITY) VALUES ('S01', 300, 1, 6), ('P01', 300, 1, 2)");

            // Only one price row is made for spec 300 even though it sits in two departments,
            // using its retail price of 20, the drug's name and its measure unit. A second call
            // finds nothing left to price.
            Assert.Equal("1", (string)X(new Service().AddDrugDictionaryBatch("U2")).Element("Count"));
            Assert.Equal(20m, Scalar("SELECT PRICE FROM DRUG_PRICE WHERE DRUG_SPEC_ID = 300 AND CHARGE_NAME = '阿莫西林胶囊' AND PACKAGE_UNIT_NAME = '盒'"));
            Assert.Equal("0", (string)X(new Service().AddDrugDictionaryBatch("U2")).Element("Count"));
        }

        [Fact]
        public void AdjustPharmacyDrugPriceChangesThePriceAndRecordsTheDeptStock()
        {
            // The price of item 1 goes from 12.5 to 15. The adjustment record keeps P01's stock of
            // that drug at the time, 3 + 10 = 13.
            Ok(X(new Service().AdjustPharmacyDrugPrice(Items("<DrugPriceId>1</DrugPriceId><Price>15</Price>"), "U1", "P01")));

            Assert.Equal(15m, Scalar("SELECT PRICE FROM DRUG_PRICE WHERE DRUG_PRICE_ID = 1"));
            Assert.Equal(13m, Scalar("SELECT STOCK_QUANTITY FROM DRUG_PRICE_ADJUST WHERE DRUG_PRICE_ID = 1 AND OLD_PRICE = 12.5 AND NEW_PRICE = 15 AND DEPT_ID = 'P01'"));
            // Price 9 does not exist, so the whole list fails and price 2 stays at 3 instead of
            // becoming 4.
            Fails("药品价格 9 不存在或新价小于 0！", new Service().AdjustPharmacyDrugPrice(Items("<DrugPriceId>2</DrugPriceId><Price>4</Price>", "<DrugPriceId>9</DrugPriceId><Price>1</Price>"), "U1", "P01"));
            Assert.Equal(3m, Scalar("SELECT PRICE FROM DRUG_PRICE WHERE DRUG_PRICE_ID = 2"));
        }

        [Fact]
        public void DrugStockinfoOutsideReturnsToTheStorageOrToTheFirm()
        {
            // Flag 0 returns stock from U1's pharmacy to storage S01. Batch 11 goes from 3 to 1,
            // S01 gets 2 boxes under the same batch B1, and an out-storage bill is saved already
            // flagged as a refund with status 2.
            XElement back = X(new Service().DrugStockinfoOutside("<root><StorageDeptId>S01</StorageDeptId>" + Items("<StockId>11</StockId><Quantity>2</Quantity>").Substring(6), "0", "U1"));
            Ok(back);
            Assert.Equal(1m, Quantity(11));
            Assert.Equal(2m, Scalar("SELECT QUANTITY FROM PHARMACY_DRUG_STOCK WHERE DEPT_ID = 'S01' AND BATCH_NO = 'B1'"));
            Assert.Equal(1, Rows("SELECT * FROM OUT_STORAGE_MAIN WHERE OUT_STORAGE_MAIN_ID = @p0 AND IS_REFUND = 1 AND STATUS = 2", (string)back.Element("OutStorageMainId")).Count);

            // Giving S01's row a purchase price of 4 makes the firm return's value −2 × 4 = −8.
            Exec("UPDATE PHARMACY_DRUG_STOCK SET PURCHASE_PRICE = 4 WHERE DEPT_ID = 'S01'");
            string stockId = Rows("SELECT ID FROM PHARMACY_DRUG_STOCK WHERE DEPT_ID = 'S01'")[0][0].ToString();
            // Flag 1 returns U2's S01 stock to firm 3. It empties that row and saves an in-storage
            // bill of class 10 that is already tallied.
            XElement toFirm = X(new Service().DrugStockinfoOutside("<root><FirmId>3</FirmId>" + Items("<StockId>" + stockId + "</StockId><Quantity>2</Quantity>").Substring(6), "1", "U2"));
            Ok(toFirm);
            Assert.Equal("-8", (string)toFirm.Element("Due"));
            Assert.Equal(0m, Scalar("SELECT QUANTITY FROM PHARMACY_DRUG_STOCK WHERE ID = @p0", stockId));
            Assert.Equal(1, Rows("SELECT * FROM IN_STORAGE_MAIN WHERE IN_STORAGE_CLASS_ID = 10 AND FIRM_ID = 3 AND IS_TALLY = 1").Count);

            // Stock 12 belongs to P01, not to U2's S01, so it is refused.
            Fails("本科室没有库存 12！", new Service().DrugStockinfoOutside(Items("<StockId>12</StockId><Quantity>1</Quantity>"), "1", "U2"));
            // Any flag other than 0 or 1 is rejected.
            Fails("flag 只能为 0（药剂科）或 1（药库）！", new Service().DrugStockinfoOutside(Items(), "2", "U2"));
        }
    }
}

/*
 * Reads and adjusts drug stock. PHARMACY_DRUG_STOCK holds batch rows per department and spec, with
 * quantity, batch number, prices and dates. DRUG_STOCK holds one row per department and drug, with
 * a virtual stock figure and a lower limit. Batch quantities change only through
 * UpdateDrugStockQuantity and virtual stock only through UpdateStockVirtual. The reads join drug,
 * spec, price, area and department tables for pick lists, warnings, expiry, purchase plans and
 * prescribing details. The DrugColumns prefix ends with a comma so that each single-row lookup can
 * append its own price and unit columns.
 */
using System.Collections.Generic;
using System.Data;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Drug
{
    public class DrugStockDAL : AbstractDAL, IDrugStockDAL
    {
        public DrugStockDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public IList<PharmacyDrugStock> SelectPharmacyDrugStock(string deptId, decimal drugSpecId)
        {
            // Runs the same query as SelectDrugStockByDrugIdAndDepId and converts it to a list.
            // That method takes the spec ID first and the department second.
            return ToList<PharmacyDrugStock>(SelectDrugStockByDrugIdAndDepId(drugSpecId, deptId));
        }

        public DataSet SelectDrugStockByDrugIdAndDepId(decimal drugSpecId, string deptId)
        {
            // Returns the batches of one spec in one department, oldest ID first.
            return Query("SELECT * FROM PHARMACY_DRUG_STOCK WHERE DEPT_ID = @p0 AND DRUG_STOCK_ID_SPEC = @p1 ORDER BY ID", deptId, drugSpecId);
        }

        public PharmacyDrugStock SelectDrugStockById(decimal id)
        {
            return First<PharmacyDrugStock>(Query("SELECT * FROM PHARMACY_DRUG_STOCK WHERE ID = @p0", id));
        }

        public bool UpdateDrugStockQuantity(decimal id, decimal change)
        {
            // Adds change in one statement, with a negative value taking stock out. The QUANTITY +
            // change >= 0 guard refuses any change that would go below zero: quantity 3 with
            // change -5 updates nothing and returns false, and so does an unknown ID.
            return Execute("UPDATE PHARMACY_DRUG_STOCK SET QUANTITY = QUANTITY + @p1 WHERE ID = @p0 AND QUANTITY + @p1 >= 0", id, change) > 0;
        }

        public decimal InsertDrugStock(PharmacyDrugStock stock)
        {
            return Insert("PHARMACY_DRUG_STOCK", stock);
        }

        public bool UpdateStockVirtual(string deptId, decimal drugSpecId, decimal change)
        {
            // Adds a zero row for the department and the spec's drug first, so the UPDATE below
            // has a row to change. OR IGNORE skips the insert when it would break a constraint.
            Execute("INSERT OR IGNORE INTO DRUG_STOCK (DEPT_ID, DRUG_ID, STOCK_VIRTUAL) SELECT @p0, DRUG_ID, 0 FROM DRUG_SPEC WHERE DRUG_SPEC_ID = @p1", deptId, drugSpecId);
            // Virtual stock is kept per drug, not per spec: the spec is resolved to its DRUG_ID,
            // so changes on two specs of one drug add into the same row. IFNULL reads NULL as 0,
            // no floor is checked, and an unknown spec matches no row and returns false.
            return Execute("UPDATE DRUG_STOCK SET STOCK_VIRTUAL = IFNULL(STOCK_VIRTUAL, 0) + @p2 WHERE DEPT_ID = @p0"
                + " AND DRUG_ID = (SELECT DRUG_ID FROM DRUG_SPEC WHERE DRUG_SPEC_ID = @p1)", deptId, drugSpecId, change) > 0;
        }

        public DataSet SelectInventory(string drugSpecIds, string deptIds)
        {
            // Each filter is Order.DispenseDAL.InIds formatted with its parameter index (0 or 1)
            // and its column. An empty or null list turns that filter off through the @p = ''
            // test.
            return Query("SELECT S.*, D.DEPT_NAME FROM PHARMACY_DRUG_STOCK S LEFT JOIN DEPARTMENT D ON D.DEPT_ID = S.DEPT_ID"
                + " WHERE (@p0 = '' OR " + string.Format(Order.DispenseDAL.InIds, 0, "S.DRUG_STOCK_ID_SPEC") + ")"
                + " AND (@p1 = '' OR " + string.Format(Order.DispenseDAL.InIds, 1, "S.DEPT_ID") + ") ORDER BY S.DEPT_ID, S.DRUG_STOCK_ID_SPEC, S.ID",
                drugSpecIds ?? "", deptIds ?? "");
        }

        public DataSet SelectDrugStorageByDrugSpecDept2(decimal drugSpecId, string drugSpec, string deptId, string batchNo)
        {
            // The aliases swap names: FIRM_ID comes back as FIRM_UNIT_NAME_ID, and PRODUC_AREA_ID
            // comes back as FIRM_ID. An empty drugSpec or batchNo skips that filter, but the
            // department filter is always applied.
            return Query("SELECT S.ID, S.QUANTITY, S.BATCH_NO, S.PURCHASE_PRICE, S.FIRM_ID AS FIRM_UNIT_NAME_ID, S.PRODUC_AREA_ID AS FIRM_ID"
                + " FROM PHARMACY_DRUG_STOCK S JOIN DRUG_SPEC P ON P.DRUG_SPEC_ID = S.DRUG_STOCK_ID_SPEC"
                + " WHERE S.DRUG_STOCK_ID_SPEC = @p0 AND (@p1 = '' OR P.DRUG_SPEC = @p1) AND S.DEPT_ID = @p2 AND (@p3 = '' OR S.BATCH_NO = @p3) ORDER BY S.ID",
                drugSpecId, drugSpec ?? "", deptId, batchNo ?? "");
        }

        public DataSet SelectDrugStockInfo(string drugSpecId, string drugId, string firmId, string producAreaId)
        {
            // Every filter is optional, and an empty or null string skips it. Batches come
            // earliest expiry first, then by ID.
            return Query("SELECT S.ID AS DRUG_STOCK_ID, S.DEPT_ID, S.BATCH_NO, S.APPROVAL_NO, S.PURCHASE_PRICE, S.EXPIRE_DATE, S.PRODUCTION_DATE, S.PRODUC_AREA_ID,"
                + " A.PRODUC_AREA_NAME, S.QUANTITY AS STOCK_AMOUNT FROM PHARMACY_DRUG_STOCK S JOIN DRUG_SPEC P ON P.DRUG_SPEC_ID = S.DRUG_STOCK_ID_SPEC"
                + " LEFT JOIN PRODUC_AREA A ON A.PRODUC_AREA_ID = S.PRODUC_AREA_ID WHERE (@p0 = '' OR S.DRUG_STOCK_ID_SPEC = @p0) AND (@p1 = '' OR P.DRUG_ID = @p1)"
                + " AND (@p2 = '' OR S.FIRM_ID = @p2) AND (@p3 = '' OR S.PRODUC_AREA_ID = @p3) ORDER BY S.EXPIRE_DATE, S.ID",
                drugSpecId ?? "", drugId ?? "", firmId ?? "", producAreaId ?? "");
        }

        public IList<DrugStockSpecInfo> SelectDrugStockSpecInfo(decimal drugId, string hospitalId)
        {
            // Returns one row per spec of the drug, with two totals. STOCK_VIRTUAL sums DRUG_STOCK
            // for the whole drug, so every spec row shows the same figure. STOCK_AMOUNT sums the
            // batch quantities of that spec only. An empty hospitalId counts all hospitals, and
            // IFNULL gives 0 when nothing matches.
            return ToList<DrugStockSpecInfo>(Query("SELECT D.DRUG_CODE, D.DRUG_NAME, P.DRUG_SPEC AS PACKAGE_SPEC, D.MAX_MEASURE_UNIT_NAME AS PACKAGE_UNIT,"
                + " (SELECT IFNULL(SUM(K.STOCK_VIRTUAL), 0) FROM DRUG_STOCK K JOIN DEPARTMENT T ON T.DEPT_ID = K.DEPT_ID WHERE K.DRUG_ID = D.DRUG_ID"
                + " AND (@p1 = '' OR T.HOSPITAL_ID = @p1)) AS STOCK_VIRTUAL,"
                + " (SELECT IFNULL(SUM(S.QUANTITY), 0) FROM PHARMACY_DRUG_STOCK S WHERE S.DRUG_STOCK_ID_SPEC = P.DRUG_SPEC_ID AND (@p1 = '' OR S.HOSPITAL_ID = @p1)) AS STOCK_AMOUNT"
                + " FROM DRUG D JOIN DRUG_SPEC P ON P.DRUG_ID = D.DRUG_ID WHERE D.DRUG_ID = @p0 ORDER BY P.DRUG_SPEC_ID", drugId, hospitalId ?? ""));
        }

        public DataSet SelectDrugStockWaringInfo(string deptId)
        {
            // Lists DRUG_STOCK rows whose virtual stock, with NULL read as 0, is below
            // STOCK_LOWER_LIMIT; for example, 3 against a limit of 10 is listed. A row with a NULL
            // limit never qualifies, and an empty deptId covers all departments.
            return Query("SELECT K.DEPT_ID, K.DRUG_ID, D.DRUG_CODE, D.DRUG_NAME, IFNULL(K.STOCK_VIRTUAL, 0) AS STOCK_VIRTUAL, K.STOCK_LOWER_LIMIT"
                + " FROM DRUG_STOCK K JOIN DRUG D ON D.DRUG_ID = K.DRUG_ID WHERE (@p0 = '' OR K.DEPT_ID = @p0) AND IFNULL(K.STOCK_VIRTUAL, 0) < K.STOCK_LOWER_LIMIT"
                + " ORDER BY K.DEPT_ID, K.DRUG_ID", deptId ?? "");
        }

        public DataSet SelectDrugExpireDateInfo(string deptId, System.DateTime expireBefore)
        {
            // Returns batches that still hold stock and expire strictly before expireBefore; an
            // empty department means all departments.
            return Query("SELECT S.ID, S.DEPT_ID, S.DRUG_STOCK_ID_SPEC AS DRUG_SPEC_ID, D.DRUG_NAME, P.DRUG_SPEC, S.BATCH_NO, S.EXPIRE_DATE, S.QUANTITY"
                + " FROM PHARMACY_DRUG_STOCK S JOIN DRUG_SPEC P ON P.DRUG_SPEC_ID = S.DRUG_STOCK_ID_SPEC JOIN DRUG D ON D.DRUG_ID = P.DRUG_ID"
                + " WHERE (@p0 = '' OR S.DEPT_ID = @p0) AND S.QUANTITY > 0 AND S.EXPIRE_DATE < @p1 ORDER BY S.EXPIRE_DATE, S.ID", deptId ?? "", expireBefore);
        }

        public DataSet SelectPurchasePlan(string deptId)
        {
            // Sums the department's batch quantities per drug across its specs. When the total is
            // below the drug's lower limit, PLAN_QUANTITY is the shortfall: a limit of 50 with 12
            // in stock plans 38, and no batches at all plans 50.
            return Query("SELECT D.DRUG_ID, D.DRUG_CODE, D.DRUG_NAME, IFNULL(Q.AMOUNT, 0) AS STOCK_AMOUNT, K.STOCK_LOWER_LIMIT,"
                + " K.STOCK_LOWER_LIMIT - IFNULL(Q.AMOUNT, 0) AS PLAN_QUANTITY FROM DRUG_STOCK K JOIN DRUG D ON D.DRUG_ID = K.DRUG_ID"
                + " LEFT JOIN (SELECT P.DRUG_ID, SUM(S.QUANTITY) AS AMOUNT FROM PHARMACY_DRUG_STOCK S JOIN DRUG_SPEC P ON P.DRUG_SPEC_ID = S.DRUG_STOCK_ID_SPEC"
                + " WHERE S.DEPT_ID = @p0 GROUP BY P.DRUG_ID) Q ON Q.DRUG_ID = K.DRUG_ID"
                + " WHERE K.DEPT_ID = @p0 AND IFNULL(Q.AMOUNT, 0) < K.STOCK_LOWER_LIMIT ORDER BY D.DRUG_ID", deptId ?? "");
        }

        public DataSet SelectDrugSelInfo(string inputCode, string deptId)
        {
            // Matches the name by substring and the code and input code by prefix. STOCK_AMOUNT
            // sums every batch of the spec in deptId, or in all departments when deptId is empty.
            return Query("SELECT D.DRUG_ID, D.DRUG_CODE, D.DRUG_NAME, P.DRUG_SPEC_ID, P.DRUG_SPEC, P.RETAIL_PRICE,"
                + " (SELECT IFNULL(SUM(S.QUANTITY), 0) FROM PHARMACY_DRUG_STOCK S WHERE S.DRUG_STOCK_ID_SPEC = P.DRUG_SPEC_ID AND (@p1 = '' OR S.DEPT_ID = @p1)) AS STOCK_AMOUNT"
                + " FROM DRUG D JOIN DRUG_SPEC P ON P.DRUG_ID = D.DRUG_ID WHERE D.FLAG_INVALID = 0 AND P.FLAG_INVALID = 0"
                + " AND (D.DRUG_NAME LIKE '%' || @p0 || '%' OR D.DRUG_CODE LIKE @p0 || '%' OR D.INPUT_CODE LIKE @p0 || '%') ORDER BY D.DRUG_ID, P.DRUG_SPEC_ID",
                inputCode ?? "", deptId ?? "");
        }

        public DataSet SelectPharmacyHolding(decimal drugSpecId, decimal quantity)
        {
            // Only departments with DEPT_CLASS_ID 4 are considered. A department qualifies when
            // its batches of the spec together hold at least quantity; for example, batches of 3
            // and 4 meet a request for 6.
            return Query("SELECT S.DEPT_ID, D.DEPT_NAME FROM PHARMACY_DRUG_STOCK S JOIN DEPARTMENT D ON D.DEPT_ID = S.DEPT_ID"
                + " WHERE D.DEPT_CLASS_ID = 4 AND S.DRUG_STOCK_ID_SPEC = @p0 GROUP BY S.DEPT_ID, D.DEPT_NAME HAVING SUM(S.QUANTITY) >= @p1 ORDER BY S.DEPT_ID",
                drugSpecId, quantity);
        }

        /// <summary>
        /// 开药信息的列：药品编码、名称、收费类型、包装单位、剂量单位与换算
        /// </summary>
        private const string DrugColumns = "SELECT D.DRUG_ID, D.DRUG_CODE, D.DRUG_NAME, D.CHARGE_TYPE, D.MEASURE_UNIT_NAME AS DOSE_UNIT_NAME,"
            + " IFNULL(D.DOSE_PER_UNIT, 1) AS DOSE_PER_UNIT, IFNULL(S.AMOUNT_PER_PACKAGE, 1) AS AMOUNT_PER_PACKAGE, ";

        public DrugStockFirmInfo SelectDrugStockFirmInfoForLABService(string deptId, decimal drugProduceId, decimal drugPriceId)
        {
            // The price and package unit come from the given DRUG_PRICE row, and PACKAGE_SPEC
            // falls back to the spec text when the price has none. The inner join to DRUG_STOCK
            // returns nothing unless the department has a row for the drug.
            return First<DrugStockFirmInfo>(Query(DrugColumns + "P.PRICE, IFNULL(P.SPEC, S.DRUG_SPEC) AS PACKAGE_SPEC, P.PACKAGE_UNIT_NAME AS PACKAGE_UNIT"
                + " FROM DRUG_PRICE P JOIN DRUG_SPEC S ON S.DRUG_SPEC_ID = P.DRUG_SPEC_ID JOIN DRUG D ON D.DRUG_ID = S.DRUG_ID"
                + " JOIN DRUG_STOCK K ON K.DEPT_ID = @p0 AND K.DRUG_ID = D.DRUG_ID WHERE S.DRUG_SPEC_ID = @p1 AND P.DRUG_PRICE_ID = @p2 AND S.FLAG_INVALID = 0",
                deptId, drugProduceId, drugPriceId));
        }

        public DrugStockSpecInfo SelectDrugStockInfoSpec(string deptId, decimal drugProduceId)
        {
            // Uses the spec's retail price and the department's virtual stock. As above, a
            // department without a DRUG_STOCK row for the drug gets no result.
            return First<DrugStockSpecInfo>(Query(DrugColumns + "S.RETAIL_PRICE AS CURRENT_PRICE, S.DRUG_SPEC AS PACKAGE_SPEC, S.MEASURE_UNIT_NAME AS PACKAGE_UNIT,"
                + " K.STOCK_VIRTUAL FROM DRUG_SPEC S JOIN DRUG D ON D.DRUG_ID = S.DRUG_ID JOIN DRUG_STOCK K ON K.DEPT_ID = @p0 AND K.DRUG_ID = D.DRUG_ID"
                + " WHERE S.DRUG_SPEC_ID = @p1 AND S.FLAG_INVALID = 0", deptId, drugProduceId));
        }

        public DrugStorageInfo SelectDrugStorageInfo(string deptId, decimal drugProduceId)
        {
            // Needs a batch with positive quantity in the department instead of a DRUG_STOCK row.
            // LIMIT 1 keeps one row when several batches qualify.
            return First<DrugStorageInfo>(Query(DrugColumns + "S.RETAIL_PRICE AS CURRENT_PRICE, S.DRUG_SPEC AS PACKAGE_SPEC, S.MEASURE_UNIT_NAME AS PACKAGE_UNIT"
                + " FROM PHARMACY_DRUG_STOCK B JOIN DRUG_SPEC S ON S.DRUG_SPEC_ID = B.DRUG_STOCK_ID_SPEC JOIN DRUG D ON D.DRUG_ID = S.DRUG_ID"
                + " WHERE B.DEPT_ID = @p0 AND S.DRUG_SPEC_ID = @p1 AND B.QUANTITY > 0 AND S.FLAG_INVALID = 0 LIMIT 1", deptId, drugProduceId));
        }
    

        public DrugStockFirmInfo SelectDrugStockInfoFirm(string deptId, decimal drugSpecId)
        {
            // Among the spec's price rows, the newest (highest DRUG_PRICE_ID) is used.
            return First<DrugStockFirmInfo>(Query(DrugColumns + "P.PRICE, IFNULL(P.SPEC, S.DRUG_SPEC) AS PACKAGE_SPEC, P.PACKAGE_UNIT_NAME AS PACKAGE_UNIT"
                + " FROM DRUG_PRICE P JOIN DRUG_SPEC S ON S.DRUG_SPEC_ID = P.DRUG_SPEC_ID JOIN DRUG D ON D.DRUG_ID = S.DRUG_ID"
                + " JOIN DRUG_STOCK K ON K.DEPT_ID = @p0 AND K.DRUG_ID = D.DRUG_ID WHERE P.DRUG_SPEC_ID = @p1 AND S.FLAG_INVALID = 0"
                + " ORDER BY P.DRUG_PRICE_ID DESC LIMIT 1", deptId, drugSpecId));
        }

        public DrugStorageInfo SelectOneDrugStorageInfoByDrugInventoryId(decimal drugInventoryId, string deptId)
        {
            // Finds the batch by its ID, but only within deptId. Neither quantity nor the spec's
            // invalid flag is checked, so empty batches are returned too.
            return First<DrugStorageInfo>(Query(DrugColumns + "S.RETAIL_PRICE AS CURRENT_PRICE, S.DRUG_SPEC AS PACKAGE_SPEC, S.MEASURE_UNIT_NAME AS PACKAGE_UNIT"
                + " FROM PHARMACY_DRUG_STOCK B JOIN DRUG_SPEC S ON S.DRUG_SPEC_ID = B.DRUG_STOCK_ID_SPEC JOIN DRUG D ON D.DRUG_ID = S.DRUG_ID"
                + " WHERE B.ID = @p0 AND B.DEPT_ID = @p1", drugInventoryId, deptId));
        }

        public DataSet SelectDrugBatchInfo(decimal drugSpecId, string deptId, bool withZero)
        {
            // A withZero of false adds B.QUANTITY > 0, so empty batches are hidden. The retail
            // price is cast to REAL before it is returned.
            return Query("SELECT B.ID, B.BATCH_NO, B.QUANTITY, CAST(S.RETAIL_PRICE AS REAL) AS RETAIL_PRICE FROM PHARMACY_DRUG_STOCK B"
                + " JOIN DRUG_SPEC S ON S.DRUG_SPEC_ID = B.DRUG_STOCK_ID_SPEC WHERE B.DRUG_STOCK_ID_SPEC = @p0 AND B.DEPT_ID = @p1"
                + (withZero ? "" : " AND B.QUANTITY > 0") + " ORDER BY B.ID", drugSpecId, deptId);
        }
    }
}

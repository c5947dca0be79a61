/*
 * Reads and changes drug prices. It fetches a price row, overwrites a price, logs an adjustment,
 * creates missing price rows for stocked items, and searches prices for a web service. The price
 * update and the adjustment log are separate statements, so a caller that needs both must make
 * both calls.
 */
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Drug
{
    public class DrugPriceDAL : AbstractDAL, IDrugPriceDAL
    {
        public DrugPriceDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DrugPrice GetDrugPriceById(decimal drugPriceId)
        {
            return First<DrugPrice>(Query("SELECT * FROM DRUG_PRICE WHERE DRUG_PRICE_ID = @p0", drugPriceId));
        }

        public bool UpdateDrugPrice(decimal drugPriceId, decimal price)
        {
            // Returns false when no row has that ID.
            return Execute("UPDATE DRUG_PRICE SET PRICE = @p1 WHERE DRUG_PRICE_ID = @p0", drugPriceId, price) > 0;
        }

        public bool InsertDrugPriceAdjust(decimal drugPriceId, string deptId, decimal oldPrice, decimal newPrice, decimal stockQuantity, string operatorId, System.DateTime adjustTime)
        {
            // Records the old and new price with the stock quantity and operator. DRUG_PRICE
            // itself is not changed here.
            return Execute("INSERT INTO DRUG_PRICE_ADJUST (DRUG_PRICE_ID, DEPT_ID, OLD_PRICE, NEW_PRICE, STOCK_QUANTITY, OPERATOR_ID, ADJUST_TIME)"
                + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", drugPriceId, deptId, oldPrice, newPrice, stockQuantity, operatorId, adjustTime) > 0;
        }

        public int InsertDrugPriceForStock()
        {
            // Creates a DRUG_PRICE row for each spec and package unit that has positive stock but
            // no price row yet, copying code, name, spec and retail price. DISTINCT merges batches
            // that share a spec and unit, and NOT EXISTS makes a repeated call insert nothing new.
            // Returns the number of inserted rows.
            return Execute("INSERT INTO DRUG_PRICE (DRUG_SPEC_ID, CHARGE_CODE, CHARGE_NAME, SPEC, PACKAGE_UNIT_ID, PACKAGE_UNIT_NAME, PRICE)"
                + " SELECT DISTINCT K.DRUG_STOCK_ID_SPEC, D.DRUG_CODE, D.DRUG_NAME, S.DRUG_SPEC, K.PACKAGE_UNIT_ID, S.MEASURE_UNIT_NAME, S.RETAIL_PRICE"
                + " FROM PHARMACY_DRUG_STOCK K JOIN DRUG_SPEC S ON S.DRUG_SPEC_ID = K.DRUG_STOCK_ID_SPEC JOIN DRUG D ON D.DRUG_ID = S.DRUG_ID"
                + " WHERE K.QUANTITY > 0 AND NOT EXISTS (SELECT 1 FROM DRUG_PRICE P WHERE P.DRUG_SPEC_ID = K.DRUG_STOCK_ID_SPEC AND P.PACKAGE_UNIT_ID = K.PACKAGE_UNIT_ID)");
        }

        public System.Data.DataSet SelectDrugPriceByInputCodeForWebService(string inputCode)
        {
            // Matches drugs only by INPUT_CODE prefix, and both the drug and the spec must be
            // valid. Area and class names may be null because of the LEFT JOINs.
            return Query("SELECT P.DRUG_PRICE_ID, P.CHARGE_CODE, P.CHARGE_NAME, P.SPEC, P.PACKAGE_UNIT_NAME, P.PRICE, D.DRUG_NAME, D.INPUT_CODE,"
                + " S.DRUG_SPEC, S.RETAIL_PRICE, S.MEASURE_UNIT_NAME, A.PRODUC_AREA_NAME, C.DRUG_CLASS_NAME"
                + " FROM DRUG_PRICE P JOIN DRUG_SPEC S ON S.DRUG_SPEC_ID = P.DRUG_SPEC_ID JOIN DRUG D ON D.DRUG_ID = S.DRUG_ID"
                + " LEFT JOIN PRODUC_AREA A ON A.PRODUC_AREA_ID = S.PRODUC_AREA_ID LEFT JOIN DRUG_CLASS C ON C.DRUG_CLASS_ID = D.DRUG_CLASS_ID"
                + " WHERE D.INPUT_CODE LIKE @p0 || '%' AND D.FLAG_INVALID = 0 AND S.FLAG_INVALID = 0 ORDER BY D.INPUT_CODE, P.DRUG_PRICE_ID", inputCode);
        }
    }
}

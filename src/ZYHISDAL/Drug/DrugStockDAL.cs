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
            return ToList<PharmacyDrugStock>(SelectDrugStockByDrugIdAndDepId(drugSpecId, deptId));
        }

        public DataSet SelectDrugStockByDrugIdAndDepId(decimal drugSpecId, string deptId)
        {
            return Query("SELECT * FROM PHARMACY_DRUG_STOCK WHERE DEPT_ID = @p0 AND DRUG_STOCK_ID_SPEC = @p1 ORDER BY ID", deptId, drugSpecId);
        }

        public PharmacyDrugStock SelectDrugStockById(decimal id)
        {
            return First<PharmacyDrugStock>(Query("SELECT * FROM PHARMACY_DRUG_STOCK WHERE ID = @p0", id));
        }

        public bool UpdateDrugStockQuantity(decimal id, decimal change)
        {
            return Execute("UPDATE PHARMACY_DRUG_STOCK SET QUANTITY = QUANTITY + @p1 WHERE ID = @p0 AND QUANTITY + @p1 >= 0", id, change) > 0;
        }

        public decimal InsertDrugStock(PharmacyDrugStock stock)
        {
            return Insert("PHARMACY_DRUG_STOCK", stock);
        }

        public bool UpdateStockVirtual(string deptId, decimal drugSpecId, decimal change)
        {
            Execute("INSERT OR IGNORE INTO DRUG_STOCK (DEPT_ID, DRUG_ID, STOCK_VIRTUAL) SELECT @p0, DRUG_ID, 0 FROM DRUG_SPEC WHERE DRUG_SPEC_ID = @p1", deptId, drugSpecId);
            return Execute("UPDATE DRUG_STOCK SET STOCK_VIRTUAL = IFNULL(STOCK_VIRTUAL, 0) + @p2 WHERE DEPT_ID = @p0"
                + " AND DRUG_ID = (SELECT DRUG_ID FROM DRUG_SPEC WHERE DRUG_SPEC_ID = @p1)", deptId, drugSpecId, change) > 0;
        }

        public DataSet SelectInventory(string drugSpecIds, string deptIds)
        {
            return Query("SELECT S.*, D.DEPT_NAME FROM PHARMACY_DRUG_STOCK S LEFT JOIN DEPARTMENT D ON D.DEPT_ID = S.DEPT_ID"
                + " WHERE (@p0 = '' OR " + string.Format(Order.DispenseDAL.InIds, 0, "S.DRUG_STOCK_ID_SPEC") + ")"
                + " AND (@p1 = '' OR " + string.Format(Order.DispenseDAL.InIds, 1, "S.DEPT_ID") + ") ORDER BY S.DEPT_ID, S.DRUG_STOCK_ID_SPEC, S.ID",
                drugSpecIds ?? "", deptIds ?? "");
        }

        public DataSet SelectPharmacyHolding(decimal drugSpecId, decimal quantity)
        {
            return Query("SELECT S.DEPT_ID, D.DEPT_NAME FROM PHARMACY_DRUG_STOCK S JOIN DEPARTMENT D ON D.DEPT_ID = S.DEPT_ID"
                + " WHERE D.DEPT_CLASS_ID = 4 AND S.DRUG_STOCK_ID_SPEC = @p0 GROUP BY S.DEPT_ID, D.DEPT_NAME HAVING SUM(S.QUANTITY) >= @p1 ORDER BY S.DEPT_ID",
                drugSpecId, quantity);
        }
    }
}

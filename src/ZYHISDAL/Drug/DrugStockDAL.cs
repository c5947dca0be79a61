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
    }
}

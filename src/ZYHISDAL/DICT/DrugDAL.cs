using System.Data;
using ZYUtilTools;

namespace ZYHISDAL.DICT
{
    public class DrugDAL : AbstractDAL, IDrugDAL
    {
        public DrugDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DataSet SelectDrugInfo(string useType, string inputCode)
        {
            string sql = "SELECT D.*, D.PRODUC_AREA_ID AS Manufacturer, A.PRODUC_AREA_NAME AS ManufacturerName"
                + " FROM DRUG D LEFT JOIN PRODUC_AREA A ON A.PRODUC_AREA_ID = D.PRODUC_AREA_ID"
                + " WHERE D.DRUG_KIND = 1 AND D.FLAG_INVALID = 0 AND (@p0 <> '2' OR D.FLAG_ANTIBIOTIC = 1)"
                + " AND (@p1 = '' OR D.INPUT_CODE LIKE @p1 || '%' OR D.DRUG_NAME LIKE '%' || @p1 || '%') ORDER BY D.DRUG_CODE";
            return Query(sql, useType, inputCode ?? "");
        }

        public string SelectCustomClassificationId(decimal drugId)
        {
            return (Scalar("SELECT CUSTOM_CLASSIFICATION_ID FROM DRUG WHERE DRUG_ID = @p0", drugId) ?? "").ToString();
        }
    }
}

/*
 * Maintains CHARGE_PRICE rows and keeps the SELECT_CHARGE copy of code, name, input code, price,
 * spec and unit in step. Inserts copy the new row across by id, while UpdateChargePrice changes
 * only CHARGE_PRICE and UpdateSelectChargeTable pushes the same fields separately.
 */
using System;
using System.Data;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Charge
{
    public class ChargeManagementDAL : AbstractDAL, IChargeManagementDAL
    {
        public ChargeManagementDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public int SelectMaxOrderNo()
        {
            // Gives the next order number rather than the maximum: an empty table yields 0 + 1 =
            // 1.
            return Convert.ToInt32(Scalar("SELECT IFNULL(MAX(ORDER_NO), 0) + 1 FROM CHARGE_PRICE"));
        }

        public bool InsertNewChargePrice(ChargePrice chargePrice)
        {
            // The id Insert returns is written back onto chargePrice, so the copy below and the
            // caller both use it.
            chargePrice.ChargeId = Insert("CHARGE_PRICE", chargePrice);
            // INSERT OR REPLACE overwrites a SELECT_CHARGE row that clashes on a unique key
            // instead of failing.
            Execute("INSERT OR REPLACE INTO SELECT_CHARGE (CHARGE_ID, CHARGE_CODE, CHARGE_NAME, INPUT_CODE, PRICE, SPEC, MEASURE_UNIT_NAME)"
                + " SELECT CHARGE_ID, CHARGE_CODE, CHARGE_NAME, INPUT_CODE, PRICE, SPEC, MEASURE_UNIT_NAME FROM CHARGE_PRICE WHERE CHARGE_ID = @p0", chargePrice.ChargeId);
            return chargePrice.ChargeId > 0;
        }

        public ChargePrice SelectChargePriceById(decimal chargeId)
        {
            return First<ChargePrice>(Query("SELECT * FROM CHARGE_PRICE WHERE CHARGE_ID = @p0", chargeId));
        }

        public bool UpdateChargePrice(ChargePrice chargePrice)
        {
            return Update("CHARGE_PRICE", chargePrice, "CHARGE_ID");
        }

        public bool UpdateSelectChargeTable(ChargePrice chargePrice)
        {
            Execute("UPDATE SELECT_CHARGE SET CHARGE_CODE = @p1, CHARGE_NAME = @p2, INPUT_CODE = @p3, PRICE = @p4, SPEC = @p5, MEASURE_UNIT_NAME = @p6"
                + " WHERE CHARGE_ID = @p0", chargePrice.ChargeId, chargePrice.ChargeCode, chargePrice.ChargeName, chargePrice.InputCode, chargePrice.Price,
                chargePrice.Spec, chargePrice.MeasureUnitName);
            return true;
        }

        public DataSet SelectChargePriceForWebService(string inputCode, int beginChargeType, int endChargeType, int topCount, string hospitalId)
        {
            // Input and charge codes match by prefix and the name by substring; topCount 20
            // appends " LIMIT 20", and 0 or less adds no limit.
            string sql = "SELECT * FROM CHARGE_PRICE WHERE FLAG_INVALID = 0 AND CHARGE_TYPE BETWEEN @p1 AND @p2"
                + " AND (INPUT_CODE LIKE @p0 || '%' OR CHARGE_CODE LIKE @p0 || '%' OR CHARGE_NAME LIKE '%' || @p0 || '%')"
                + (string.IsNullOrEmpty(hospitalId) ? "" : " AND HOSPITAL_ID = @p3") + " ORDER BY ORDER_NO"
                + (topCount > 0 ? " LIMIT " + topCount : "");
            // hospitalId is passed as @p3 even when its clause is left out; a null inputCode
            // becomes "", so each pattern reduces to '%'.
            return Query(sql, inputCode ?? "", beginChargeType, endChargeType, hospitalId);
        }
    }
}

/*
 * Reads register classes and their fees. It lists classes by invalid flag, lists first-visit
 * prices under the alias amount, maps charges to prices for one class, and answers yes-or-no
 * questions through COUNT(*) > 0. Each method is one independent query.
 */
using System.Data;
using ZYUtilTools;

namespace ZYHISDAL.DICT
{
    public class RegisterClassDAL : AbstractDAL, IRegisterClassDAL
    {
        public RegisterClassDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DataSet SelectRegisterClass(string flagInvalid)
        {
            return Query("SELECT REGISTER_CLASS_ID, REGISTER_CLASS_NAME, PRICE_FIRST, PRICE_SECOND, CHARGE_ID, ORDER_NO, FLAG_INVALID FROM REGISTER_CLASS"
                + " WHERE FLAG_INVALID = @p0 ORDER BY ORDER_NO", flagInvalid);
        }

        public DataSet SelectRegisterClassAmount()
        {
            // PRICE_FIRST is renamed amount, and only valid classes are included.
            return Query("SELECT REGISTER_CLASS_ID, REGISTER_CLASS_NAME, PRICE_FIRST AS amount FROM REGISTER_CLASS WHERE FLAG_INVALID = 0 ORDER BY ORDER_NO");
        }

        public System.Collections.Generic.IDictionary<decimal, decimal> SelectRCChargeByRCID(int registerClassId, bool isFirst)
        {
            System.Collections.Generic.Dictionary<decimal, decimal> charges = new System.Collections.Generic.Dictionary<decimal, decimal>();
            // isFirst picks PRICE_FIRST or PRICE_SECOND as column text, not as a parameter. CAST
            // AS REAL makes the stored price numeric before conversion. Rows with CHARGE_ID 0 or
            // below are left out.
            foreach (DataRow row in Query("SELECT CHARGE_ID, CAST(" + (isFirst ? "PRICE_FIRST" : "PRICE_SECOND") + " AS REAL) AS PRICE FROM REGISTER_CLASS"
                + " WHERE REGISTER_CLASS_ID = @p0 AND CHARGE_ID > 0", registerClassId).Tables[0].Rows)
            {
                // The indexer assignment overwrites rather than throws, so two rows with the same
                // charge keep the later row's price.
                charges[System.Convert.ToDecimal(row["CHARGE_ID"])] = System.Convert.ToDecimal(row["PRICE"]);
            }
            return charges;
        }

        public bool RegisterClassIsFree(int registerClassId)
        {
            // A class counts as free only when both the first and the second price are 0; an
            // unknown ID also gives false.
            return System.Convert.ToInt32(Scalar("SELECT COUNT(*) FROM REGISTER_CLASS WHERE REGISTER_CLASS_ID = @p0"
                + " AND PRICE_FIRST = 0 AND PRICE_SECOND = 0", registerClassId)) > 0;
        }

        public bool SelectIsAddRegister(int registerClassId)
        {
            // An unknown ID or any FLAG_ADD_REGISTER other than 1 gives false.
            return System.Convert.ToInt32(Scalar("SELECT COUNT(*) FROM REGISTER_CLASS WHERE REGISTER_CLASS_ID = @p0 AND FLAG_ADD_REGISTER = 1", registerClassId)) > 0;
        }
    }
}

/*
 * Reads and writes charge price items (CHARGE_PRICE), their child items (CHARGE_PRICE_CHILD) and
 * surcharges (CHARGE_SURCHARGE). Callers get single items as mapped models and lists either as
 * models or as DataSets. Several queries take ID lists as comma-separated text.
 * SelectChargeChildPriceDs matches that text inside SQL, and SelectChargePriceList passes it
 * through IdList.
 */
using System.Collections.Generic;
using System.Data;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.COMM
{
    public class ChargePriceDAL : AbstractDAL, IChargePriceDAL
    {
        public ChargePriceDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public ChargePrice SelectChargePriceById(decimal chargeId)
        {
            // Every FLAG_* column is returned a second time under an IS_* alias, so the model can
            // fill IS_-named members from the same row.
            return First<ChargePrice>(Query("SELECT *, FLAG_CLINIC AS IS_CLINIC, FLAG_LAB AS IS_LAB, FLAG_MODIFY AS IS_MODIFY, FLAG_NURSE AS IS_NURSE,"
                + " FLAG_OUT AS IS_OUT, FLAG_SUB AS IS_SUB, FLAG_SUPER AS IS_SUPER, FLAG_SURGERY AS IS_SURGERY, FLAG_DECIMAL AS IS_DECIMAL,"
                + " FLAG_INVALID AS IS_INVALID FROM CHARGE_PRICE WHERE CHARGE_ID = @p0", chargeId));
        }

        public DataSet SelectChargPriceDsForWebService(string inputCode, string hospitalId, string isAll)
        {
            // A null or empty hospitalId skips the hospital filter, and isAll '1' also returns
            // invalid items. inputCode matches anywhere in CHARGE_NAME but only as a prefix of
            // INPUT_CODE or CHARGE_CODE. For example, "AB" matches code "AB01" but not "XAB".
            return Query("SELECT P.*, I.INVOICE_NAME, A.ACCOUNT_NAME, M.MED_REC_NAME, B.BILL_NAME, F.FINANCE_NAME, D.DEPT_NAME"
                + " FROM CHARGE_PRICE P LEFT JOIN INVOICE_ITEM I ON I.INVOICE_ITEM_ID = P.INVOICE_ITEM_ID"
                + " LEFT JOIN ACCOUNT_ITEM A ON A.ACCOUNT_ITEM_ID = P.ACCOUNT_ITEM_ID LEFT JOIN MED_REC_ITEM M ON M.MED_REC_ITEM_ID = P.MED_REC_ITEM_ID"
                + " LEFT JOIN BILL_ITEM B ON B.BILL_ITEM_ID = P.BILL_ITEM_ID LEFT JOIN FINANCE_ITEM F ON F.FINANCE_ITEM_ID = P.FINANCE_ITEM_ID"
                + " LEFT JOIN DEPARTMENT D ON D.DEPT_ID = P.EXE_DEPT_ID"
                + " WHERE (ifnull(@p1, '') = '' OR P.HOSPITAL_ID = @p1) AND (@p2 = '1' OR P.FLAG_INVALID = 0)"
                + " AND (P.CHARGE_NAME LIKE '%' || @p0 || '%' OR P.INPUT_CODE LIKE @p0 || '%' OR P.CHARGE_CODE LIKE @p0 || '%')"
                + " ORDER BY P.CHARGE_ID", inputCode, hospitalId, isAll);
        }

        public bool InsertChargePriceChild(ChargeGroup group)
        {
            // The extra column and value give CHILD_AMOUNT from group.MeasureNum, the same field
            // that the read query fills by aliasing CHILD_AMOUNT as MEASURE_NUM.
            return Insert("CHARGE_PRICE_CHILD", group, "CHILD_AMOUNT", group.MeasureNum) > 0;
        }

        public DataSet SelectChargeChildPriceDs(string chargeIds)
        {
            // The list and each ID are both wrapped in commas so that only whole entries match.
            // For example, chargeIds "3,15" becomes ",3,15,", which contains ",15," but not ",5,".
            // Entries therefore must not contain spaces.
            return Query("SELECT C.CHARGE_PRICE_ID, C.CHILD_PRICE_ID, P.CHARGE_NAME, P.PRICE AS CHILD_PRICE, C.CHILD_AMOUNT"
                + " FROM CHARGE_PRICE_CHILD C JOIN CHARGE_PRICE P ON P.CHARGE_ID = C.CHILD_PRICE_ID"
                + " WHERE instr(',' || @p0 || ',', ',' || C.CHARGE_PRICE_ID || ',') > 0 ORDER BY C.CHARGE_PRICE_ID, C.CHILD_PRICE_ID", chargeIds);
        }

        public DataSet SelectChargePriceByOrderId(decimal orderId)
        {
            // QUANTITY comes from the order-to-charge link row. Invalid charge items are left out.
            return Query("SELECT P.*, V.QUANTITY FROM ORDER_VS_CHARGE V JOIN CHARGE_PRICE P ON P.CHARGE_ID = V.CHARGE_ID"
                + " WHERE V.ORDER_ID = @p0 AND P.FLAG_INVALID = 0 ORDER BY P.CHARGE_ID", orderId);
        }

        public IList<ChargePrice> SelectChargePriceList(string chargeIds)
        {
            // The comma-separated IDs go through IdList and are placed straight into the IN list
            // as text.
            return ToList<ChargePrice>(Query("SELECT * FROM CHARGE_PRICE WHERE CHARGE_ID IN (" + IdList(chargeIds) + ")"));
        }
    

        public DataSet SelectSurcharge(decimal chargeId, string surchargeType)
        {
            return Query("SELECT * FROM CHARGE_SURCHARGE WHERE CHARGE_ID = @p0 AND SURCHARGE_TYPE = @p1", chargeId, surchargeType);
        }

        public bool SelectIsDeriveSurchargeType(string spec)
        {
            // A null spec is sent as "" so a value is always bound. Any matching surcharge row
            // makes the result true.
            return System.Convert.ToInt32(Scalar("SELECT COUNT(*) FROM CHARGE_SURCHARGE WHERE SPEC = @p0", spec ?? "")) > 0;
        }
    }
}

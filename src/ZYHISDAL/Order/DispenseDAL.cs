/*
 * Reads and changes inpatient dispensing data: pending requests in DISPENSE_REQ, dispense headers
 * in DISPENSE_MAIN and their lines in DISPENSE_DETAIL. Most id-list filters use the InIds
 * template, which binds the whole comma list as one parameter and tests each row's id with LIKE.
 * The string overload of DeleteDispenseReq instead places IdList output into an IN clause. Each
 * method runs one statement and keeps nothing between calls.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Order
{
    public class DispenseDAL : AbstractDAL, IDispenseDAL
    {
        /// <summary>
        /// 逗号相隔的 ID 串（参数 @p{0}）含本行的列 {1}
        /// </summary>
        internal const string InIds = "(',' || REPLACE(@p{0}, ' ', '') || ',') LIKE ('%,' || {1} || ',%')";

        public DispenseDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public IList<DispenseReq> SelectDispenseReqList(decimal patInHosId, string inOrderIds)
        {
            // Uses InIds with parameter 1 and R.IN_ORDER_ID: spaces are stripped from the bound
            // list, the list is wrapped in commas, and each row's id is searched for between
            // commas. Example: "12, 15" becomes ",12,15,", which matches ids 12 and 15 but not 1
            // or 125. DRUG_CHARGE_ID is returned a second time under the name
            // DRUG_STOCK_ID_PRODUCER.
            return ToList<DispenseReq>(Query("SELECT R.*, O.ORDER_MAIN_ID, R.DRUG_CHARGE_ID AS DRUG_STOCK_ID_PRODUCER, P.PACKAGE_UNIT_NAME AS PACKAGE_UNIT"
                + " FROM DISPENSE_REQ R LEFT JOIN IN_ORDER O ON O.IN_ORDER_ID = R.IN_ORDER_ID LEFT JOIN DRUG_PRICE P ON P.DRUG_PRICE_ID = R.DRUG_CHARGE_ID"
                + " WHERE R.PAT_IN_HOS_ID = @p0 AND " + string.Format(InIds, 1, "R.IN_ORDER_ID") + " ORDER BY R.PHARMACY_ID, R.REQ_ID", patInHosId, inOrderIds));
        }

        public DataSet SelectDispenseReq(string patInHosIds, int orderType, decimal[] dispenseClassIds, string pharmacyId, string reqMainId,
            string startTime, string endTime, string wardId, string nurseDeptId, string clinicDeptId)
        {
            // Each optional filter has the form (param = '' OR ...), so an empty string switches
            // it off; the null arguments are turned into "" below for that reason. An orderType
            // below 0 switches off the type filter. patInHosIds and reqMainId go through InIds, so
            // both are comma lists.
            string sql = "SELECT R.*, P.CHARGE_NAME, P.SPEC, P.PACKAGE_UNIT_NAME, P.PRICE FROM DISPENSE_REQ R"
                + " LEFT JOIN DRUG_PRICE P ON P.DRUG_PRICE_ID = R.DRUG_CHARGE_ID WHERE " + string.Format(InIds, 0, "R.PAT_IN_HOS_ID")
                + " AND (@p1 < 0 OR R.ORDER_TYPE = @p1) AND (@p2 = '' OR R.PHARMACY_ID = @p2)"
                + " AND (@p3 = '' OR " + string.Format(InIds, 3, "R.REQ_MAIN_ID") + ")"
                + " AND (@p4 = '' OR R.REQ_TIME >= @p4) AND (@p5 = '' OR R.REQ_TIME <= @p5)"
                + " AND (@p6 = '' OR R.WARD_ID = @p6) AND (@p7 = '' OR R.NURSE_DEPT_ID = @p7) AND (@p8 = '' OR R.CLINIC_DEPT_ID = @p8)";
            if (dispenseClassIds != null && dispenseClassIds.Length > 0)
            {
                // Class ids are formatted with G0 and written into the SQL text as an IN list; for
                // example, {3, 7} adds IN (3,7). A null or empty array adds no class filter.
                sql += " AND R.DISPENSE_CLASS_ID IN (" + string.Join(",", dispenseClassIds.Select(d => d.ToString("G0"))) + ")";
            }
            // The arguments bind in order to @p0 through @p8, matching the placeholders above.
            // Results are ordered by stay and then by request id.
            return Query(sql + " ORDER BY R.PAT_IN_HOS_ID, R.REQ_ID", patInHosIds, orderType, pharmacyId ?? "", reqMainId ?? "",
                startTime ?? "", endTime ?? "", wardId ?? "", nurseDeptId ?? "", clinicDeptId ?? "");
        }

        public IList<DispenseReq> SelectDispenseReqByIds(string reqIds, string pharmacyId)
        {
            // Both the id list and the pharmacy must match, so listed ids that belong to another
            // pharmacy are not returned.
            return ToList<DispenseReq>(Query("SELECT * FROM DISPENSE_REQ WHERE " + string.Format(InIds, 0, "REQ_ID")
                + " AND PHARMACY_ID = @p1 ORDER BY PAT_IN_HOS_ID, REQ_ID", reqIds, pharmacyId));
        }

        public DataSet SelectDispenseReqFailInfo(string reqIds)
        {
            // A null FAIL_REASON comes back as an empty REASON. Ids with no remaining DISPENSE_REQ
            // row produce no row.
            return Query("SELECT IN_ORDER_ID, IFNULL(FAIL_REASON, '') AS REASON FROM DISPENSE_REQ WHERE "
                + string.Format(InIds, 0, "REQ_ID"), reqIds);
        }

        public bool UpdateDispenseReqFailReason(decimal reqId, string reason)
        {
            return Execute("UPDATE DISPENSE_REQ SET FAIL_REASON = @p1 WHERE REQ_ID = @p0", reqId, reason) > 0;
        }

        public bool DeleteDispenseReq(decimal reqId)
        {
            return Execute("DELETE FROM DISPENSE_REQ WHERE REQ_ID = @p0", reqId) > 0;
        }

        public decimal InsertDispenseMain(DispenseMain main)
        {
            return Insert("DISPENSE_MAIN", main);
        }

        public decimal InsertDispenseDetail(DispenseDetail detail)
        {
            return Insert("DISPENSE_DETAIL", detail);
        }

        public DispenseDetail SelectDispenseDetailById(decimal dispenseDetailId)
        {
            return First<DispenseDetail>(Query("SELECT * FROM DISPENSE_DETAIL WHERE DISPENSE_DETAIL_ID = @p0", dispenseDetailId));
        }

        public bool UpdateDispenseDetailRefundQuantity(decimal dispenseDetailId, decimal quantity)
        {
            // Adds quantity to the stored REFUND_QUANTITY in SQL instead of overwriting it.
            return Execute("UPDATE DISPENSE_DETAIL SET REFUND_QUANTITY = REFUND_QUANTITY + @p1 WHERE DISPENSE_DETAIL_ID = @p0",
                dispenseDetailId, quantity) > 0;
        }

        public DispenseDetail SelectDispenseDetailByInBillId(decimal inBillId)
        {
            // Only lines with a positive QUANTITY qualify, and the one with the lowest
            // DISPENSE_DETAIL_ID is returned when several share the bill.
            return First<DispenseDetail>(Query("SELECT * FROM DISPENSE_DETAIL WHERE IN_BILL_ID = @p0 AND QUANTITY > 0 ORDER BY DISPENSE_DETAIL_ID", inBillId));
        }

        public bool DeleteDispenseReq(string reqIds)
        {
            // Unlike the InIds filters, reqIds becomes a literal IN list through IdList and is
            // placed in the SQL text. Returns true when at least one request was deleted.
            return Execute("DELETE FROM DISPENSE_REQ WHERE REQ_ID IN (" + IdList(reqIds) + ")") > 0;
        }
    }
}

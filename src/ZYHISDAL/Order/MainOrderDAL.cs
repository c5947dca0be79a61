/*
 * Reads and writes outpatient main orders, their tooth positions and prescription rows through the
 * AbstractDAL helpers. Main order IDs arrive as comma-separated strings and are inlined through
 * IdList, which parses each item as a number. Prescription codes are instead bound as parameters,
 * either one per code or as a single comma-joined string matched with commas around it. Many reads
 * skip rows with FLAG_INVALID set. Signing moves orders from PRESCRIPTION_STATUS -1 to 1 and
 * stamps the prescription row, creating that row first when none exists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZYHISModel;
using ZYHISModel.Order;
using ZYUtilTools;

namespace ZYHISDAL.Order
{
    public class MainOrderDAL : AbstractDAL, IMainOrderDAL
    {
        public MainOrderDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public MainOrders SelectMainOrder(decimal mainOrderId)
        {
            // There is no filter on FLAG_INVALID, so a voided order is still returned. The result
            // is null when the ID is absent.
            return First<MainOrders>(Query("SELECT * FROM MAIN_ORDERS WHERE MAIN_ORDER_ID = @p0", mainOrderId));
        }

        public IList<MainOrders> SelectMainOrders(string mainOrderIds, int prescriptionStatus)
        {
            // @p0 appears twice. With -1 the first test is true and every valid order in the list
            // comes back; with 1, only orders whose PRESCRIPTION_STATUS is 1 are returned.
            return ToList<MainOrders>(Query("SELECT * FROM MAIN_ORDERS WHERE FLAG_INVALID = 0 AND MAIN_ORDER_ID IN (" + IdList(mainOrderIds) + ")"
                + " AND (@p0 < 0 OR PRESCRIPTION_STATUS = @p0) ORDER BY MAIN_ORDER_ID", prescriptionStatus));
        }

        public IList<decimal> SelectMainOrderIdListForPrescriptionStatus(decimal patId, string presCode, int prescriptionStatus)
        {
            return Query("SELECT MAIN_ORDER_ID FROM MAIN_ORDERS WHERE PAT_ID = @p0 AND PRES_CODE = @p1 AND PRESCRIPTION_STATUS = @p2 AND FLAG_INVALID = 0",
                patId, presCode, prescriptionStatus).Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToDecimal(r[0])).ToList();
        }

        public IList<decimal> SelectMainOrderIdListByPresCode(decimal patId, string presCode)
        {
            // Each code becomes its own parameter after patId: "P1,P2" gives IN (@p1,@p2) with
            // arguments [patId, "P1", "P2"]. Codes are not trimmed, so a space after a comma stays
            // part of the code.
            string[] codes = presCode.Split(',');
            return Query("SELECT MAIN_ORDER_ID FROM MAIN_ORDERS WHERE PAT_ID = @p0 AND PRES_CODE IN (" + string.Join(",", codes.Select((c, i) => "@p" + (i + 1)))
                + ") AND FLAG_INVALID = 0 ORDER BY MAIN_ORDER_ID", new object[] { patId }.Concat(codes).ToArray()).Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToDecimal(r[0])).ToList();
        }

        public DataSet SelectMainOrdersDsByMainOrderid(decimal patId, string mainOrderIds)
        {
            return Query("SELECT * FROM MAIN_ORDERS WHERE PAT_ID = @p0 AND MAIN_ORDER_ID IN (" + IdList(mainOrderIds) + ")", patId);
        }

        public int UpdateOrderStatusExtendByInvoiceDetailId(string invoiceDetailIds, int trackType, string operatorId, string deptId)
        {
            int count = Execute("UPDATE MAIN_ORDERS SET ORDER_STATUS_EXTEND = @p0, EXTEND_OPERATOR_ID = @p1, EXTEND_DEPT_ID = @p2"
                + " WHERE INVOICE_DETAIL_ID IN (" + IdList(invoiceDetailIds) + ")", trackType, operatorId, deptId);
            // The row count becomes a status code: any updated row gives 1, and none gives 2.
            return count > 0 ? 1 : 2;
        }

        public int SelectTodayOrderCount(decimal patId, decimal orderId, DateTime today)
        {
            // date() compares calendar days only, so the time part of today plays no role.
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM MAIN_ORDERS WHERE PAT_ID = @p0 AND ORDER_ID = @p1 AND FLAG_INVALID = 0"
                + " AND date(CREATE_TIME) = date(@p2)", patId, orderId, today));
        }

        public int UpdateRequestForm(decimal mainOrderId, decimal requestFormId, int requestType)
        {
            return Execute("UPDATE MAIN_ORDERS SET REQUEST_FORM_ID = @p1, REQUEST_TYPE = @p2 WHERE MAIN_ORDER_ID = @p0", mainOrderId, requestFormId, requestType);
        }

        public DataTable SelectMainOrdersNoRequestForm(decimal patId, string presCode, string mainOrderIds, int requestKind)
        {
            // IFNULL(..., -1) <= 0 treats a missing or non-positive REQUEST_FORM_ID as no form
            // yet. Copy detaches the returned table from its DataSet.
            return Query("SELECT * FROM MAIN_ORDERS WHERE PAT_ID = @p0 AND PRES_CODE = @p1 AND REQUEST_KIND = @p2 AND IFNULL(REQUEST_FORM_ID, -1) <= 0"
                + " AND FLAG_INVALID = 0 AND MAIN_ORDER_ID IN (" + IdList(mainOrderIds) + ")", patId, presCode, requestKind).Tables[0].Copy();
        }

        public bool UpdateDiagnoseNames(string mainOrderIds, string diagnoseNames)
        {
            return Execute("UPDATE MAIN_ORDERS SET DIAGNOSE_NAMES = @p0 WHERE MAIN_ORDER_ID IN (" + IdList(mainOrderIds) + ")", diagnoseNames) > 0;
        }

        public IList<decimal> SignPrescription(decimal patId, string presCode, string docId, DateTime signTime)
        {
            // The IDs are read before the update, because afterwards these orders no longer have
            // status -1 and could not be found.
            IList<decimal> ids = SelectMainOrderIdListForPrescriptionStatus(patId, presCode, -1);
            Execute("UPDATE MAIN_ORDERS SET PRESCRIPTION_STATUS = 1 WHERE PAT_ID = @p0 AND PRES_CODE = @p1 AND PRESCRIPTION_STATUS = -1 AND FLAG_INVALID = 0",
                patId, presCode);
            // INSERT OR IGNORE adds a bare prescription row when none conflicts. This gives a
            // first-time signature a row for the next UPDATE to stamp.
            Execute("INSERT OR IGNORE INTO OUT_PRESCRIPTION_INFO (PRES_CODE, PAT_ID) VALUES (@p0, @p1)", presCode, patId);
            Execute("UPDATE OUT_PRESCRIPTION_INFO SET PRESCRIPTION_STATUS = 1, SIGN_DOC_ID = @p1, SIGN_TIME = @p2 WHERE PRES_CODE = @p0", presCode, docId, signTime);
            return ids;
        }

        public bool UpdatePrescriptionDiagnosis(string quotedPresCodes, OutPrescriptionInfo info)
        {
            // Quotes and spaces are stripped and the codes joined, so "'A', 'B'" gives "A,B",
            // bound as one string. instr on ",A,B," then finds ",A," but not a code such as AB.
            // With no codes there is no update, and the result is true either way.
            string codes = string.Join(",", quotedPresCodes.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim().Trim('\'')));
            if (codes == "")
            {
                return true;
            }
            Execute("UPDATE OUT_PRESCRIPTION_INFO SET DIAGNOSE_ID_WEST_MED = @p1, DIAGNOSE_NAME_WEST_MED = @p2, OTHER_DIAGNOSE_IDS = @p3, OTHER_DIAGNOSE_NAMES = @p4"
                + " WHERE instr(',' || @p0 || ',', ',' || PRES_CODE || ',') > 0", codes, info.DiagnoseIdWestMed, info.DiagnoseNameWestMed,
                info.OtherDiagnoseIds, info.OtherDiagnoseNames);
            return true;
        }

        public bool SavePatPresCode(decimal outPatId, string presCode, DateTime createTime)
        {
            // SQLite's INSERT OR REPLACE first deletes any row that clashes on a unique or primary
            // key, so a repeated call overwrites instead of failing.
            return Execute("INSERT OR REPLACE INTO OUT_PRES_CODE (OUT_PAT_ID, PRES_CODE, CREATE_TIME) VALUES (@p0, @p1, @p2)", outPatId, presCode, createTime) > 0;
        }

        public decimal SelectMaxMainOrderNo(decimal patId, decimal cardId)
        {
            return Convert.ToDecimal(Scalar("SELECT IFNULL(MAX(MAIN_ORDER_NO), 0) FROM MAIN_ORDERS WHERE PAT_ID = @p0 AND CARD_ID = @p1", patId, cardId));
        }

        public bool InsertMainOrder(MainOrders mainOrders)
        {
            return Insert("MAIN_ORDERS", mainOrders) > 0;
        }

        public bool InsertMainOrdersVsTooth(MainOrdersVsTooth tooth)
        {
            return Insert("MAIN_ORDERS_VS_TOOTH", tooth) > 0;
        }

        public string SelectDentalPositionImg(string toothId)
        {
            // Convert.ToString turns a null or DBNull result into "".
            return Convert.ToString(Scalar("SELECT TOOTH_IMG FROM DENTAL_POSITION WHERE TOOTH_ID = @p0", toothId));
        }

        public bool InsertOutPrescriptionInfo(OutPrescriptionInfo info)
        {
            Insert("OUT_PRESCRIPTION_INFO", info);
            return true;
        }

        public bool UpdatePrescriptionStatus(string presCode, int prescriptionStatus)
        {
            return Execute("UPDATE OUT_PRESCRIPTION_INFO SET PRESCRIPTION_STATUS = @p1 WHERE PRES_CODE = @p0", presCode, prescriptionStatus) > 0;
        }

        public bool InvalidPrescription(string presCode)
        {
            string[] codes = presCode.Split(',');
            // Codes are bound one per parameter starting at @p0, with no patient filter. The
            // result is false when no row matched.
            return Execute("UPDATE OUT_PRESCRIPTION_INFO SET FLAG_INVALID = 1 WHERE PRES_CODE IN (" + string.Join(",", codes.Select((c, i) => "@p" + i)) + ")", codes) > 0;
        }

        public bool InvalidMainOrders(string mainOrderIds, string stopDocId, string stopDeptId, DateTime stopTime)
        {
            return Execute("UPDATE MAIN_ORDERS SET FLAG_INVALID = 1, STOP_DOC_ID = @p0, STOP_DEPT_ID = @p1, STOP_TIME = @p2 WHERE MAIN_ORDER_ID IN ("
                + IdList(mainOrderIds) + ")", stopDocId, stopDeptId, stopTime) > 0;
        }

        public bool DeleteMainOrders(string mainOrderIds)
        {
            // Tooth rows are deleted first. The result reflects only whether main orders were
            // deleted.
            Execute("DELETE FROM MAIN_ORDERS_VS_TOOTH WHERE MAIN_ORDER_ID IN (" + IdList(mainOrderIds) + ")");
            return Execute("DELETE FROM MAIN_ORDERS WHERE MAIN_ORDER_ID IN (" + IdList(mainOrderIds) + ")") > 0;
        }

        public IList<MainOrders> SelectMZYSZCFOrderByPresCode(string presCodes, decimal patId)
        {
            // REPLACE removes single quotes from presCodes and commas are added around it, so
            // "'P1','P2'" becomes ",P1,P2,". LIKE '%,P1,%' then matches whole codes only. @p0 is
            // the code list and @p1 the patient.
            return ToList<MainOrders>(Query("SELECT M.*, U.USAGE_NAME, F.FREQUENCY_NAME FROM MAIN_ORDERS M LEFT JOIN USAGES U ON U.USAGE_ID = M.USAGE_ID"
                + " LEFT JOIN FREQUENCIES F ON F.FREQUENCY_ID = M.FREQUENCY_ID WHERE M.FLAG_INVALID = 0 AND M.PAT_ID = @p1"
                + " AND ',' || REPLACE(@p0, '''', '') || ',' LIKE '%,' || M.PRES_CODE || ',%' ORDER BY M.PRES_CODE, M.MAIN_ORDER_ID", presCodes, patId));
        }
    

        public bool InsertOrderExecRecord(OrderExecRecord record)
        {
            return Insert("ORDER_EXEC_RECORD", record) > 0;
        }

        public List<OrderDrugInfo> SelectDrugInfoByOrder(string mainOrderIds)
        {
            try
            {
                // Aliases such as PRES_NO and DIAGNOSE_NAME1 rename columns for the model mapping,
                // and CAST AS REAL hands numeric values to Convert.ChangeType. Only rows with
                // ORDER_PROP 1 are read, and DIAGNOSE_TYPE is fixed at 0.
                return ToList<OrderDrugInfo>(Query("SELECT M.MAIN_ORDER_ID, M.PRES_CODE AS PRES_NO, M.ORDER_NAME, M.SPEC, M.UNIT, CAST(M.PRICE AS REAL) AS PRICE,"
                    + " CAST(M.QUANTITY AS REAL) AS QUANTITY, CAST(M.AMOUNT AS REAL) AS AMOUNT, M.CHARGE_TYPE, IFNULL(D.FLAG_POISON, 0) AS FLAG_POISON,"
                    + " 0 AS DIAGNOSE_TYPE, IFNULL(P.DIAGNOSE_NAME_WEST_MED, '') AS DIAGNOSE_NAME1,"
                    + " IFNULL(P.DIAGNOSE_NAME_CHIN_MED, '') AS DIAGNOSE_NAME_CHIN_MED FROM MAIN_ORDERS M LEFT JOIN OUT_PRESCRIPTION_INFO P ON P.PRES_CODE = M.PRES_CODE"
                    + " LEFT JOIN DRUG_SPEC S ON S.DRUG_SPEC_ID = M.DRUG_PRODUCE_ID LEFT JOIN DRUG D ON D.DRUG_ID = S.DRUG_ID"
                    + " WHERE M.ORDER_PROP = 1 AND M.FLAG_INVALID = 0 AND M.MAIN_ORDER_ID IN (" + IdList(mainOrderIds) + ") ORDER BY M.PRES_CODE, M.MAIN_ORDER_ID")).ToList();
            }
            catch (FormatException)
            {
                // This is reached when IdList meets a non-numeric ID or a value fails to convert,
                // so a bad ID string yields null rather than an exception.
                return null;
            }
        }

        public List<OutPrescriptionInfo> SelectOutPrescriptionInfoByPatId(decimal patId)
        {
            // Rows are sorted newest first by CREATE_TIME, with ties broken by descending
            // PRES_CODE. The extra ToList turns the IList into the List the interface returns.
            return ToList<OutPrescriptionInfo>(Query("SELECT * FROM OUT_PRESCRIPTION_INFO WHERE PAT_ID = @p0 AND FLAG_INVALID = 0"
                + " ORDER BY CREATE_TIME DESC, PRES_CODE DESC", patId)).ToList();
        }

        public DataSet SelectOrderInfoByOutPatId(decimal patId)
        {
            return Query("SELECT MAIN_ORDER_ID, PRES_CODE, ORDER_STATUS, CAST(AMOUNT AS REAL) AS AMOUNT, MEMO FROM MAIN_ORDERS"
                + " WHERE PAT_ID = @p0 AND FLAG_INVALID = 0 AND IFNULL(PRES_CODE, '') <> '' ORDER BY MAIN_ORDER_ID", patId);
        }
    

        public DataSet SelectMainOrdersForCopy(decimal patId, string presCode)
        {
            // Several columns are repeated under the alias names the copy reads. The inner JOIN
            // drops orders without a prescription row. An order with several valid tooth rows
            // appears once per tooth.
            return Query("SELECT M.*, M.SAME_DAY_MEDICATION_NUM AS SAMEDAY_MEDICATION_NUM, M.FLAG_ZI_FEI AS FLAG_ZIFEI, M.FLAG_ZI_FEI AS IsZiFei,"
                + " M.FLAG_RESCUE_ORDER AS FLAG_RESCUE, T.TOOTH_ID AS ToothId, T.TOOTH_IMG AS ToothImg, P.PRESCRIPTION_MEMO, P.AGENT_ID_CARD AS AGENT_IDENTITY_CARD,"
                + " P.AGENT_NAME, P.AGENT_PHONE AS AGENT_TELEPHONE, P.PAT_WEIGHT, P.USAGE_MEMO, P.OINTMENT_SIDE_TYPE_ID, P.OINTMENT_SIDE_MEMO, P.DECOCTING_METHOD_ID"
                + " FROM MAIN_ORDERS M JOIN OUT_PRESCRIPTION_INFO P ON P.PRES_CODE = M.PRES_CODE"
                + " LEFT JOIN MAIN_ORDERS_VS_TOOTH T ON T.MAIN_ORDER_ID = M.MAIN_ORDER_ID AND T.FLAG_INVALID = 0"
                + " WHERE M.PAT_ID = @p0 AND M.PRES_CODE = @p1 AND M.FLAG_INVALID = 0 ORDER BY M.ORDER_MAIN_ID, M.MAIN_ORDER_ID", patId, presCode);
        }

        public DataSet SelectOutNetworkDrugs(string presCode)
        {
            // The inner joins keep only orders that resolve to a drug through DRUG_SPEC and DRUG.
            // Of those, only drugs with FLAG_NETWORKING_ITEM 0 are returned.
            return Query("SELECT M.ORDER_NAME FROM MAIN_ORDERS M JOIN DRUG_SPEC S ON S.DRUG_SPEC_ID = M.DRUG_PRODUCE_ID JOIN DRUG D ON D.DRUG_ID = S.DRUG_ID"
                + " WHERE M.PRES_CODE = @p0 AND M.ORDER_PROP = 1 AND M.FLAG_INVALID = 0 AND D.FLAG_NETWORKING_ITEM = 0 ORDER BY M.MAIN_ORDER_ID", presCode);
        }

        public int SelectUnsignedCount(string mainOrderIds)
        {
            // Counts valid orders still at PRESCRIPTION_STATUS -1. A non-numeric ID throws
            // FormatException from IdList.
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM MAIN_ORDERS WHERE MAIN_ORDER_ID IN (" + IdList(mainOrderIds) + ") AND FLAG_INVALID = 0 AND PRESCRIPTION_STATUS = -1"));
        }
    }
}

/*
 * Builds search queries for item pickers: one that unions dictionary charge items from DICT_ORDERS
 * with pharmacy drug stock, and two top-N lookups for drug specs and charge items. Values are
 * bound as positional @pN arguments gathered in a List<object>, and each value's index in that
 * list must equal the number in its placeholder. Variable-length department or pharmacy lists
 * become extra placeholders appended after the fixed ones; DeptIn does this for the two lookups.
 * The union search matches the input code as a prefix of code or name, while the lookups match
 * names anywhere.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZYHISModel.Order;
using ZYUtilTools;

namespace ZYHISDAL.Order
{
    public class OrderChargeSelectDAL : AbstractDAL, IOrderChargeSelectDAL
    {
        public OrderChargeSelectDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DataSet SelectOrdersInfoForMzysz(ParamDocOrderSelect param, string hospitalId)
        {
            //@p0 输入码 @p1/@p2 收费类型范围 @p3 收费类型 @p4 性别 @p5 是否区分院区 @p6 院区
            List<object> args = new List<object> { param.InputCode ?? "", param.BeginChargeType, param.EndChargeType,
                param.ChargeTypeOrOrderClass, param.patSexId, param.IsOpenGroupHospital, hospitalId ?? "" };
            // Charge-type filter shared by both branches, with {0} filled in by the column name.
            // An end type @p2 ≤ 0 switches the range off, and @p3 ≤ 0 switches the exact match
            // off. Example: @p1=2, @p2=5, @p3=0 keeps types 2 through 5.
            string type = " AND (@p2 <= 0 OR {0} BETWEEN @p1 AND @p2) AND (@p3 <= 0 OR {0} = @p3)";
            // This first SELECT fixes the column names and order, and the drug branch must supply
            // the same number of columns in the same order. For DrugAndHerbal, ' AND 0 = 1'
            // empties this branch, so only drugs can appear.
            string sql = "SELECT O.ORDER_ID AS ID, O.ORDERS_NAME AS NAME, O.PRICE, O.ORDER_UNIT_NAME AS UNIT, O.SPEC, O.INPUT_CODE AS INPUT_CODE,"
                + " IFNULL(O.ORDER_TYPE, 0) AS CHARGE_TYPE, -1 AS DRUG_ID, O.EXE_DEPT_ID, E.DEPT_NAME AS DeptName, NULL AS STOCK_VIRTUAL,"
                + " 0 AS FLAG_WARNING, 1 AS AMOUNT_PER_PACKAGE, '' AS MIN_PACKAGE_NAME, -1 AS ANTICANCER_LEVEL, '' AS CUSTOM_CLASSIFICATION_ID,"
                + " IFNULL(O.NETWORKING_PAT_CLASS_ID_STR, '') AS NETWORKING_PAT_CLASS_ID_STR, IFNULL(O.NETWORKING_ITEM_MEMO, '') AS NETWORKING_ITEM_MEMO,"
                + " '' AS CHARGE_TYPE_NAME, '' AS ZFBL, '' AS IsNetItem, '' AS LIMIT_MEMO, '' AS DOSE_UNIT_NAME, '' AS PRODUC_AREA_NAME,"
                + " -1 AS DRUG_PRODUCE_ID, 100 AS SELF_BURDEN_RATIO, 1 AS DOSE_PER_UNIT"
                + " FROM DICT_ORDERS O LEFT JOIN DEPARTMENT E ON E.DEPT_ID = O.EXE_DEPT_ID"
                + " WHERE O.FLAG_INVALID = 0 AND (O.INPUT_CODE LIKE @p0 || '%' OR O.ORDERS_NAME LIKE @p0 || '%')"
                + (param.OrderProperty == OrderPropertyEnum.DrugAndHerbal ? " AND 0 = 1" : "")
                + (string.IsNullOrEmpty(param.OrderVsDeptOrderIdStr) ? "" : " AND O.ORDER_ID IN (" + IdList(param.OrderVsDeptOrderIdStr) + ")")
                + string.Format(type, "O.ORDER_TYPE")
                + " AND (@p4 <= 0 OR IFNULL(O.LIMIT_SEX_ID, -1) IN (-1, @p4)) AND (@p5 = 0 OR O.HOSPITAL_ID = @p6)";
            // Pharmacy ids are split and stripped of spaces and quotes, and '' and '-1' are
            // dropped; for example, "'101', -1" gives ["101"]. If none remain, the drug branch is
            // left out and no drugs are returned.
            List<string> pharmacies = (param.PharmacyIdStr ?? "").Split(',').Select(p => p.Trim(' ', '\'')).Where(p => p != "" && p != "-1").ToList();
            if (pharmacies.Count > 0)
            {
                // Gives one row per stock record in the selected pharmacies. FLAG_WARNING is 1
                // when virtual stock is at or below the lower limit, which counts as 0 when unset.
                // Placeholders start at @p7 because @p0–@p6 are taken; for example, two pharmacies
                // give @p7,@p8.
                sql += " UNION ALL SELECT D.DRUG_ID, D.DRUG_NAME, D.RETAIL_PRICE, D.MAX_MEASURE_UNIT_NAME, D.DRUG_SPEC, D.INPUT_CODE,"
                    + " D.CHARGE_TYPE, D.DRUG_ID, S.DEPT_ID, E.DEPT_NAME, S.STOCK_VIRTUAL,"
                    + " CASE WHEN S.STOCK_VIRTUAL <= IFNULL(S.STOCK_LOWER_LIMIT, 0) THEN 1 ELSE 0 END, IFNULL(D.AMOUNT_PER_PACKAGE, 1),"
                    + " IFNULL(D.MEASURE_UNIT_NAME, ''), IFNULL(D.ANTICANCER_LEVEL, -1), IFNULL(D.CUSTOM_CLASSIFICATION_ID, ''),"
                    + " IFNULL(D.NETWORKING_PAT_CLASS_ID_STR, ''), IFNULL(D.NETWORKING_ITEM_MEMO, ''), '', '', '', '', IFNULL(D.MEASURE_UNIT_NAME, ''),"
                    + " IFNULL(A.PRODUC_AREA_NAME, ''), -1, 100, IFNULL(D.DOSE_PER_UNIT, 1)"
                    + " FROM DRUG D JOIN DRUG_STOCK S ON S.DRUG_ID = D.DRUG_ID LEFT JOIN DEPARTMENT E ON E.DEPT_ID = S.DEPT_ID"
                    + " LEFT JOIN PRODUC_AREA A ON A.PRODUC_AREA_ID = D.PRODUC_AREA_ID"
                    + " WHERE D.FLAG_INVALID = 0 AND (D.INPUT_CODE LIKE @p0 || '%' OR D.DRUG_NAME LIKE @p0 || '%')"
                    + string.Format(type, "D.CHARGE_TYPE")
                    + " AND (@p5 = 0 OR E.HOSPITAL_ID = @p6)"
                    + " AND S.DEPT_ID IN (" + string.Join(",", pharmacies.Select((p, i) => "@p" + (i + 7))) + ")";
                // Appended after the seven fixed arguments, so the list positions line up with @p7
                // onward.
                args.AddRange(pharmacies);
            }
            // The ORDER BY applies to the whole union and uses the first SELECT's column names.
            return Query(sql + " ORDER BY INPUT_CODE, ID", args.ToArray());
        }

        public DataSet SelectDrugSpecByInputCode(string inputCode, string quotedDeptIds, int topNum)
        {
            // @p0 (input code) and @p1 (row limit) come first, and department ids are numbered
            // from @p2.
            List<object> args = new List<object> { inputCode ?? "", topNum };
            // DeptIn both returns the filter and appends its ids to args, so it must run before
            // args becomes an array.
            string stock = DeptIn("S.DEPT_ID", quotedDeptIds, args);
            // Without departments there is no stock join, so each spec appears once with null
            // ExeDeptId and StockVirtual. With departments, a spec appears once per matching stock
            // row, and specs with no stock there drop out. Spec-level values override drug-level
            // ones through IFNULL.
            string sql = "SELECT P.DRUG_SPEC_ID AS ItemId, D.DRUG_ID AS DrugId, D.DRUG_NAME AS ItemName, D.CHARGE_TYPE AS ItemClass, D.INPUT_CODE AS InputCode,"
                + " IFNULL(P.DRUG_SPEC, D.DRUG_SPEC) AS ItemSpec, D.DRUG_FORM_NAME AS DrugFormName, D.DRUG_FORM_ID AS DrugFormId,"
                + " IFNULL(P.RETAIL_PRICE, D.RETAIL_PRICE) AS UnitPrice, IFNULL(P.MEASURE_UNIT_NAME, D.MEASURE_UNIT_NAME) AS MinPackageUnitName,"
                + " D.MAX_MEASURE_UNIT_NAME AS PackageUnitName, IFNULL(P.AMOUNT_PER_PACKAGE, D.AMOUNT_PER_PACKAGE) AS AmountPerPackage,"
                + (stock == "" ? " NULL AS ExeDeptId, NULL AS StockVirtual" : " S.DEPT_ID AS ExeDeptId, S.STOCK_VIRTUAL AS StockVirtual")
                + " FROM DRUG_SPEC P JOIN DRUG D ON D.DRUG_ID = P.DRUG_ID"
                + (stock == "" ? "" : " JOIN DRUG_STOCK S ON S.DRUG_ID = D.DRUG_ID" + stock)
                + " WHERE P.FLAG_INVALID = 0 AND D.FLAG_INVALID = 0 AND (D.INPUT_CODE LIKE @p0 || '%' OR D.DRUG_NAME LIKE '%' || @p0 || '%')"
                + " ORDER BY D.INPUT_CODE, P.DRUG_SPEC_ID LIMIT @p1";
            return Query(sql, args.ToArray());
        }

        public DataSet SelectChargeOrderByInputCode(string inputCode, string quotedDeptIds, int topNum)
        {
            List<object> args = new List<object> { inputCode ?? "", topNum };
            // DeptIn adds department ids from @p2 onward to filter EXE_DEPT_ID, and an empty list
            // keeps all departments. LIMIT @p1 caps the rows at topNum.
            string sql = "SELECT O.ORDER_ID AS ItemId, O.ORDERS_NAME AS ItemName, O.ORDER_TYPE AS ItemClass, O.INPUT_CODE AS InputCode, O.SPEC AS ItemSpec,"
                + " O.PRICE AS UnitPrice, O.ORDER_UNIT_NAME AS Unit, O.EXE_DEPT_ID AS ExeDeptId, E.DEPT_NAME AS ExeDeptName"
                + " FROM DICT_ORDERS O LEFT JOIN DEPARTMENT E ON E.DEPT_ID = O.EXE_DEPT_ID"
                + " WHERE O.FLAG_INVALID = 0 AND (O.INPUT_CODE LIKE @p0 || '%' OR O.ORDERS_NAME LIKE '%' || @p0 || '%')"
                + DeptIn("O.EXE_DEPT_ID", quotedDeptIds, args) + " ORDER BY O.INPUT_CODE, O.ORDER_ID LIMIT @p1";
            return Query(sql, args.ToArray());
        }

        /// <summary>
        /// " AND 列 IN (@pN, …)"，科室列表为空时为 ""；科室ID去掉单引号后加到 args
        /// </summary>
        private static string DeptIn(string column, string quotedDeptIds, List<object> args)
        {
            // Each entry is trimmed of spaces and single quotes, and empty entries are dropped;
            // for example, "'3','7'" gives ["3","7"]. Unlike the pharmacy list, '-1' is kept here.
            List<string> ids = (quotedDeptIds ?? "").Split(',').Select(p => p.Trim(' ', '\'')).Where(p => p != "").ToList();
            if (ids.Count == 0)
            {
                return "";
            }
            // Numbering starts at the current argument count, so the new placeholders follow the
            // existing ones; with two fixed arguments, ids 3 and 7 become @p2,@p3.
            int start = args.Count;
            args.AddRange(ids);
            return " AND " + column + " IN (" + string.Join(",", ids.Select((p, i) => "@p" + (start + i))) + ")";
        }
    }
}

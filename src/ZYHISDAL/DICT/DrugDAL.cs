/*
 * Serves drug dictionary lookups and generic row writes. The searches are single queries in which
 * a null input code becomes an empty string that turns the text filter off. Single-row reads go
 * through First, and SelectNewDrugPrice returns -1 when no price is found. InsertRecord and
 * UpdateRecord take their columns from XML child elements through Pairs, which checks each element
 * name before any SQL is run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using ZYHISModel;
using ZYHISModel.DICT;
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
            // Only non-invalid drugs of DRUG_KIND 1 are listed. A useType of '2' limits the list
            // to antibiotics, and any other value leaves that test true. The input code matches
            // INPUT_CODE by prefix or DRUG_NAME by substring. The LEFT JOIN keeps drugs that have
            // no producing area, with ManufacturerName null.
            string sql = "SELECT D.*, D.PRODUC_AREA_ID AS Manufacturer, A.PRODUC_AREA_NAME AS ManufacturerName"
                + " FROM DRUG D LEFT JOIN PRODUC_AREA A ON A.PRODUC_AREA_ID = D.PRODUC_AREA_ID"
                + " WHERE D.DRUG_KIND = 1 AND D.FLAG_INVALID = 0 AND (@p0 <> '2' OR D.FLAG_ANTIBIOTIC = 1)"
                + " AND (@p1 = '' OR D.INPUT_CODE LIKE @p1 || '%' OR D.DRUG_NAME LIKE '%' || @p1 || '%') ORDER BY D.DRUG_CODE";
            // A null inputCode becomes "" so that the @p1 = '' test switches the filter off; a
            // NULL parameter would make every comparison unknown and return no rows.
            return Query(sql, useType, inputCode ?? "");
        }

        public string SelectCustomClassificationId(decimal drugId)
        {
            // Both a missing row and a NULL column end as an empty string, through ?? for null and
            // through the ToString of DBNull.
            return (Scalar("SELECT CUSTOM_CLASSIFICATION_ID FROM DRUG WHERE DRUG_ID = @p0", drugId) ?? "").ToString();
        }
    

        public DrugPrice SelectDrugPriceById(decimal drugPriceId)
        {
            // The LEFT JOIN only adds DRUG_ID from the price's spec, so a price whose spec row is
            // missing still comes back, with DRUG_ID null.
            return First<DrugPrice>(Query("SELECT P.*, S.DRUG_ID FROM DRUG_PRICE P LEFT JOIN DRUG_SPEC S ON S.DRUG_SPEC_ID = P.DRUG_SPEC_ID"
                + " WHERE P.DRUG_PRICE_ID = @p0", drugPriceId));
        }

        public DrugInfo SelectDrugById(decimal drugId)
        {
            return First<DrugInfo>(Query("SELECT * FROM DRUG WHERE DRUG_ID = @p0", drugId));
        }

        public decimal SelectNewDrugPrice(int chargeType, decimal drugSpecId, string deptId)
        {
            // With chargeType 1, the newest DRUG_PRICE row of the spec (highest DRUG_PRICE_ID)
            // gives the price; any other type uses the spec's RETAIL_PRICE. The spec row is used
            // only if its SHARE_DEPT_ID is empty or NULL, or equals deptId.
            object price = Scalar("SELECT CASE WHEN @p1 = 1 THEN (SELECT P.PRICE FROM DRUG_PRICE P WHERE P.DRUG_SPEC_ID = S.DRUG_SPEC_ID"
                + " ORDER BY P.DRUG_PRICE_ID DESC LIMIT 1) ELSE S.RETAIL_PRICE END FROM DRUG_SPEC S WHERE S.DRUG_SPEC_ID = @p0"
                + " AND (IFNULL(S.SHARE_DEPT_ID, '') = '' OR S.SHARE_DEPT_ID = @p2)", drugSpecId, chargeType, deptId);
            // No spec row, or a NULL price such as chargeType 1 with no DRUG_PRICE rows, gives -1.
            return price == null || price == DBNull.Value ? decimal.MinusOne : Convert.ToDecimal(price);
        }

        public DataSet SelectFirms(string code)
        {
            return Query("SELECT * FROM FIRM WHERE FLAG_INVALID = 0 AND (@p0 = '' OR INPUT_CODE LIKE @p0 || '%' OR FIRM_NAME LIKE '%' || @p0 || '%') ORDER BY INPUT_CODE", code ?? "");
        }

        public DataSet SelectProducAreas(string code)
        {
            return Query("SELECT * FROM PRODUC_AREA WHERE @p0 = '' OR INPUT_CODE LIKE @p0 || '%' OR PRODUC_AREA_NAME LIKE '%' || @p0 || '%' ORDER BY INPUT_CODE", code ?? "");
        }

        public DataSet SelectDrugSpecs(string code)
        {
            return Query("SELECT S.*, D.DRUG_CODE, D.DRUG_NAME, D.INPUT_CODE FROM DRUG_SPEC S JOIN DRUG D ON D.DRUG_ID = S.DRUG_ID"
                + " WHERE S.FLAG_INVALID = 0 AND D.FLAG_INVALID = 0 AND (@p0 = '' OR D.INPUT_CODE LIKE @p0 || '%' OR D.DRUG_NAME LIKE '%' || @p0 || '%')"
                + " ORDER BY D.INPUT_CODE, S.DRUG_SPEC_ID", code ?? "");
        }

        public decimal InsertRecord(string table, System.Xml.XmlNode fields)
        {
            // The columns and values come from the child elements of fields through Pairs, with a
            // bare object passed as the entity argument.
            return Insert(table, new object(), Pairs(fields));
        }

        public bool UpdateRecord(string table, string keyColumn, System.Xml.XmlNode fields)
        {
            return Update(table, new object(), keyColumn, Pairs(fields));
        }

        /// <summary>
        /// 子节点 → 列名、值（空为 NULL）；节点名只能是字母数字
        /// </summary>
        private static object[] Pairs(System.Xml.XmlNode fields)
        {
            // The list is flat: even positions hold column names and odd positions hold values.
            // For example, <DrugName>X</DrugName><Memo/> gives ColumnName("DrugName"), "X",
            // ColumnName("Memo"), null.
            List<object> pairs = new List<object>();
            // Only element children are read, so text and comment nodes between fields are
            // skipped.
            foreach (System.Xml.XmlElement field in fields.ChildNodes.OfType<System.Xml.XmlElement>())
            {
                // One bad name throws ExecptionCustom and stops the whole call. Because Pairs runs
                // as an argument, this happens before Insert or Update is called.
                if (!Regex.IsMatch(field.Name, "^[A-Za-z][A-Za-z0-9]*$"))
                {
                    throw new ExecptionCustom("字段名 " + field.Name + " 不对！");
                }
                pairs.Add(ColumnName(field.Name));
                pairs.Add(field.InnerText == "" ? null : field.InnerText);
            }
            return pairs.ToArray();
        }
    }
}

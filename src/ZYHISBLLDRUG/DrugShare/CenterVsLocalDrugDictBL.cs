/*
 * Pairs each row of a center drug dictionary table with a local dictionary entry by exact name and
 * saves each pairing through ICenterVsLocalDrugDictDAL. The six public AutoComparison methods
 * differ only in the dictionary type key, the table and column prefix, and the display name they
 * pass to the shared private AutoComparison. That method saves every center row, matched or not,
 * under mapping type McuVsType, and reports unmatched names through errMsg.
 * SelectCenterVsLocalMeasureUnitByCenterId reads back the saved local unit for one center measure
 * unit.
 */
using System.Collections.Generic;
using System.Data;
using ZYHISBLLComm;
using ZYHISDAL.DrugShare;
using ZYHISModel;
using ZYHISModel.DrugShare;
using ZYUtilTools;

namespace ZYHISBLLDRUG.DrugShare
{
    /// <summary>
    /// 医疗社区中心药品字典（类型、剂量单位、药品单位、剂型、厂商、产地）与本地字典的自动对照：按名称对上的记为已对照，其余记为未对照
    /// </summary>
    public class CenterVsLocalDrugDictBL : AbstractBLL
    {
        /// <summary>
        /// 医疗社区的对照
        /// </summary>
        private const int McuVsType = 2;

        public CenterVsLocalDrugDictBL()
        {
        }

        public CenterVsLocalDrugDictBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// The prefix passed here is also used to build column names, so the center table must
        /// carry DRUG_CLASS_ID and DRUG_CLASS_NAME; the other wrappers follow the same pattern.
        /// </summary>
        public DataTable AutoComparisonDrugClass(DataTable center, ref string errMsg)
        {
            return AutoComparison("DrugClasses", "DRUG_CLASS", "药品类型", center, ref errMsg);
        }

        public DataTable AutoComparisonDoseUnits(DataTable center, ref string errMsg)
        {
            return AutoComparison("DoseUnits", "DOSE_UNIT", "剂量单位", center, ref errMsg);
        }

        public DataTable AutoComparisonMeasureUnit(DataTable center, ref string errMsg)
        {
            return AutoComparison("MeasureUnit", "MEASURE_UNIT", "药品单位", center, ref errMsg);
        }

        public DataTable AutoComparisonDrugForms(DataTable center, ref string errMsg)
        {
            return AutoComparison("DrugForms", "DRUG_FORM", "剂型", center, ref errMsg);
        }

        public DataTable AutoComparisonFirms(DataTable center, ref string errMsg)
        {
            return AutoComparison("Firms", "FIRM", "厂商", center, ref errMsg);
        }

        public DataTable AutoComparisonProducAreas(DataTable center, ref string errMsg)
        {
            return AutoComparison("ProducAreas", "PRODUC_AREA", "产地", center, ref errMsg);
        }

        /// <summary>
        /// 中心药品单位对照的本地药品单位，未对照时为 null
        /// </summary>
        public CenterVsLocalMeasureUnits SelectCenterVsLocalMeasureUnitByCenterId(int centerMeasureUnitId)
        {
            // Reads with the same mapping type that AutoComparison writes, so only pairings saved
            // under McuVsType are found.
            return GetDALInstance<ICenterVsLocalDrugDictDAL>().SelectCenterVsLocalMeasureUnits(centerMeasureUnitId, McuVsType);
        }

        /// <summary>
        /// 中心字典行（列 table_ID、table_NAME）逐行按名称找本地字典表 table 的项并记对照；返回对上的：CENTER_ID、CENTER_NAME、LOCAL_ID、LOCAL_NAME，
        /// 有对不上的时其名称加到 errMsg 后
        /// </summary>
        private DataTable AutoComparison(string dictType, string table, string dictName, DataTable center, ref string errMsg)
        {
            ICenterVsLocalDrugDictDAL dal = GetDALInstance<ICenterVsLocalDrugDictDAL>();
            DataTable result = new DataTable();
            result.Columns.AddRange(new[] { new DataColumn("CENTER_ID"), new DataColumn("CENTER_NAME"), new DataColumn("LOCAL_ID"), new DataColumn("LOCAL_NAME") });
            List<string> notMatched = new List<string>();
            foreach (DataRow row in center.Rows)
            {
                // Column names are built from the table prefix; for example, "FIRM" reads FIRM_ID
                // and FIRM_NAME.
                string id = row[table + "_ID"].ToString();
                string name = row[table + "_NAME"].ToString();
                DataTable local = dal.SelectLocalDictByName(table, name).Tables[0];
                // When several local rows share the name, only the first row returned is used; no
                // match yields an empty local id.
                string localId = local.Rows.Count > 0 ? local.Rows[0]["ID"].ToString() : "";
                // Every center row is saved, including unmatched ones, which get an empty local id
                // and an empty local name.
                dal.SaveCenterVsLocalDict(dictType, id, name, localId, localId == "" ? "" : name, McuVsType);
                if (localId == "")
                {
                    notMatched.Add(name);
                }
                else
                {
                    result.Rows.Add(id, name, localId, name);
                }
            }
            if (notMatched.Count > 0)
            {
                // errMsg is appended to rather than replaced, so a caller running several
                // dictionaries collects all messages; for example, unmatched firms A and B add the
                // 厂商 prefix followed by "A，B".
                errMsg += dictName + "未对照：" + string.Join("，", notMatched) + "，请联系平台管理员进行对照操作！";
            }
            return result;
        }
    }
}

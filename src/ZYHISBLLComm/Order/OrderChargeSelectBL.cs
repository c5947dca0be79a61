/*
 * Serves the doctor's order picker: it passes search criteria and the session's hospital ID to the
 * order-selection data layer, and splits an item's networked-class strings to pull out the entry
 * for one patient class.
 */
using System;
using System.Data;
using System.Linq;
using ZYHISDAL.Order;
using ZYHISModel;
using ZYHISModel.Order;

namespace ZYHISBLLComm.Order
{
    /// <summary>
    /// 医生选择医嘱项目
    /// </summary>
    public class OrderChargeSelectBL : AbstractBLL
    {
        public OrderChargeSelectBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 门诊医生站按条件取可开的项目与药品
        /// </summary>
        public DataSet GetOrdersInfoForMzysz(ParamDocOrderSelect param)
        {
            // An absent session object sends an empty hospital ID instead of failing on the
            // dereference.
            return GetDALInstance<IOrderChargeSelectDAL>().SelectOrdersInfoForMzysz(param, hisDataObj == null ? "" : hisDataObj.HospitalId);
        }

        /// <summary>
        /// 从项目的联网类别串（类别ID:类别说明:自负比例;…）与限制说明串（类别ID:说明;…）中取出某联网病人类别的信息
        /// </summary>
        public OrderNetWorkingItemInfo SplitNetWorkingItenInfo(string netWorkingPatClassId, string idStr, string memoStr)
        {
            OrderNetWorkingItemInfo info = new OrderNetWorkingItemInfo { TypeMemo = "", SelfBurdenRatio = "", Memo = "" };
            // Example: idStr "3:Class A:0.2;5:Class B:0.1" with class "5" gives TypeMemo "Class B"
            // and SelfBurdenRatio "0.1"; an entry with fewer than three parts, or no match, leaves
            // both as empty strings.
            string[] item = Find(idStr, netWorkingPatClassId);
            if (item != null && item.Length >= 3)
            {
                info.TypeMemo = item[1];
                info.SelfBurdenRatio = item[2];
            }
            // The memo string is searched on its own, so a class can have a ratio without a memo
            // or the reverse.
            string[] memo = Find(memoStr, netWorkingPatClassId);
            if (memo != null && memo.Length >= 2)
            {
                info.Memo = memo[1];
            }
            return info;
        }

        /// <summary>
        /// Returns the colon-split, trimmed parts of the first semicolon-separated entry whose
        /// first part equals the trimmed class ID, or null; a null string searches nothing, empty
        /// segments are dropped, and with duplicate IDs the first entry wins.
        /// </summary>
        private static string[] Find(string str, string classId)
        {
            return (str ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Split(':').Select(p => p.Trim()).ToArray())
                .FirstOrDefault(p => p[0] == classId.Trim());
        }

        /// <summary>
        /// 按输入码查药品规格；exeDeptIds 为带单引号的药房列表，不为空时只取这些药房有库存的；topNum 为最多条数
        /// </summary>
        public DataSet DrugOrderSelectionDrugSpec(string inputCode, string exeDeptIds, string topNum)
        {
            // topNum is parsed with int.Parse, so a non-numeric or empty value throws before any
            // query runs.
            return GetDALInstance<IOrderChargeSelectDAL>().SelectDrugSpecByInputCode(inputCode, exeDeptIds, int.Parse(topNum));
        }

        /// <summary>
        /// 按输入码查诊疗收费项目；exeDeptIds 为带单引号的执行科室列表，不为空时只取这些科室执行的；topNum 为最多条数
        /// </summary>
        public DataSet ChargeOrderSelection(string inputCode, string exeDeptIds, string topNum)
        {
            // Same parsing rule for topNum as the drug search above.
            return GetDALInstance<IOrderChargeSelectDAL>().SelectChargeOrderByInputCode(inputCode, exeDeptIds, int.Parse(topNum));
        }
    }
}

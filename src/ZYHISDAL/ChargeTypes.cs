/*
 * Loads the charge type codes and names of one type class into a dictionary, using its own
 * non-transactional Transfer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ZYUtilTools;

namespace ZYHISDAL
{
    /// <summary>
    /// 收费类型字典
    /// </summary>
    public static class ChargeTypes
    {
        /// <summary>
        /// 某一类（1 医嘱类型）的收费类型：编码 → 名称
        /// </summary>
        public static Dictionary<int, string> GetChargeTypes(int typeClass)
        {
            Dictionary<int, string> types = new Dictionary<int, string>();
            DataSet ds = new Transfer(false).ExecuteDataSet("SELECT CHARGE_TYPE, CHARGE_TYPE_NAME FROM CHARGE_TYPES WHERE TYPE_CLASS = @p0", typeClass);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                // A repeated code keeps the last name read, and no rows gives an empty dictionary.
                types[Convert.ToInt32(dr["CHARGE_TYPE"])] = dr["CHARGE_TYPE_NAME"].ToString();
            }
            return types;
        }
    }
}

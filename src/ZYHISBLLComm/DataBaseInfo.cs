/*
 * Reads the database's current local time with one scalar SQL query and converts the text result
 * into a DateTime.
 */
using System;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 数据库信息
    /// </summary>
    public static class DataBaseInfo
    {
        /// <summary>
        /// 获取当前数据库服务器时间
        /// </summary>
        public static DateTime GetDataBaseNow()
        {
            return Convert.ToDateTime(new Transfer(false).ExecuteScalar("SELECT datetime('now','localtime')"));
        }
    }
}

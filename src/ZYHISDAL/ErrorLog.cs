/*
 * Writes error records to the ERROR_LOG table. Both exception overloads turn their input into one
 * message string and pass it to the string overload, which does the insert.
 */
using System;
using ZYUtilTools;

namespace ZYHISDAL
{
    /// <summary>
    /// 错误日志：写入表 ERROR_LOG
    /// </summary>
    public static class ErrorLog
    {
        public static void AddErrorLog(string methodName, Exception ex, string className)
        {
            // ex.ToString() runs outside the try, so ex must not be null here.
            AddErrorLog(methodName, ex.ToString(), className);
        }

        /// <summary>
        /// 带入参记错误：inValue 在异常信息之前
        /// </summary>
        public static void AddErrorLog(string methodName, string inValue, Exception ex, string className)
        {
            AddErrorLog(methodName, inValue + Environment.NewLine + ex, className);
        }

        public static void AddErrorLog(string methodName, string message, string className)
        {
            try
            {
                // CREATE_TIME comes from SQLite's local clock rather than from the caller, and any
                // failure of the insert is swallowed.
                new Transfer(false).ExecuteNonQuery("INSERT INTO ERROR_LOG (METHOD_NAME, ERROR_MESSAGE, CLASS_NAME, CREATE_TIME)"
                    + " VALUES (@p0, @p1, @p2, datetime('now','localtime'))", methodName, message, className);
            }
            catch (Exception)
            {
                //记日志失败不影响业务
            }
        }
    }
}

/*
 * Reads the birth date out of an ID number by fixed character positions, without checking the
 * digits.
 */
namespace ZYUtilTools
{
    /// <summary>
    /// 身份证号处理
    /// </summary>
    public static class IDCardHelper
    {
        /// <summary>
        /// 身份证号中的出生日期 yyyy-MM-dd（18 位或 15 位），其他为 ""
        /// </summary>
        public static string GetBirthday(string idCardNo)
        {
            // Null becomes empty, so the length checks fall through and "" is returned.
            idCardNo = (idCardNo ?? "").Trim();
            if (idCardNo.Length == 18)
            {
                // Characters 7 to 14 hold the date as yyyyMMdd.
                return idCardNo.Substring(6, 4) + "-" + idCardNo.Substring(10, 2) + "-" + idCardNo.Substring(12, 2);
            }
            if (idCardNo.Length == 15)
            {
                // Fifteen-character numbers hold a two-digit year, so "19" is put in front.
                return "19" + idCardNo.Substring(6, 2) + "-" + idCardNo.Substring(8, 2) + "-" + idCardNo.Substring(10, 2);
            }
            return "";
        }
    }
}

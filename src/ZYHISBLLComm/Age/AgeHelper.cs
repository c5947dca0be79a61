/*
 * Formats an age as text in the largest whole unit reached: years, months, days or hours.
 */
using System;

namespace ZYHISBLLComm.Age
{
    /// <summary>
    /// 年龄
    /// </summary>
    public static class AgeHelper
    {
        /// <summary>
        /// birthDate 到 atTime 的年龄：满 1 岁 "N岁"，满 1 月 "N月"，满 1 天 "N天"，不足 1 天 "N时"；
        /// ageRule 为年龄规则编号，只有默认规则（"" 或 "-1"）
        /// </summary>
        public static string GetAge(string ageRule, DateTime birthDate, DateTime atTime)
        {
            // Counts calendar months, then drops one if the month anniversary is still ahead. E.g.
            // born 2020-01-31 and measured at 2020-03-01 gives 2, but 31 March is ahead, so the
            // result is 1 and "1月".
            int months = (atTime.Year - birthDate.Year) * 12 + atTime.Month - birthDate.Month;
            if (birthDate.AddMonths(months) > atTime)
            {
                months--;
            }
            if (months >= 12)
            {
                return months / 12 + "岁";
            }
            if (months >= 1)
            {
                return months + "月";
            }
            TimeSpan span = atTime - birthDate;
            if (span.TotalDays >= 1)
            {
                return (int)span.TotalDays + "天";
            }
            // Hours are truncated. A birth date after atTime yields "0时" rather than a negative
            // count.
            return Math.Max(0, (int)span.TotalHours) + "时";
        }

        /// <summary>
        /// 同三参数的年龄；记为岁时岁数限在 minYears 至 maxYears 之间
        /// </summary>
        public static string GetAge(string ageRule, DateTime birthDate, DateTime atTime, int minYears, int maxYears)
        {
            string age = GetAge(ageRule, birthDate, atTime);
            if (!age.EndsWith("岁"))
            {
                return age;
            }
            // Only year results are clamped, e.g. "23岁" with range 0 to 18 gives "18岁", while "5月"
            // passes unchanged.
            return Math.Min(maxYears, Math.Max(minYears, int.Parse(age.TrimEnd('岁')))) + "岁";
        }
    }
}

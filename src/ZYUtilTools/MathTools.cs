using System;

namespace ZYUtilTools
{
    /// <summary>
    /// 金额计算
    /// </summary>
    public static class MathTools
    {
        /// <summary>
        /// 四舍五入到 decimals 位小数（五入远离零）
        /// </summary>
        public static decimal Round(decimal value, int decimals)
        {
            return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        }
    }
}

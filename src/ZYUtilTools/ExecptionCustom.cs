/*
 * Exception that adds no state of its own and hands its message straight to the base Exception.
 */
using System;

namespace ZYUtilTools
{
    /// <summary>
    /// 业务规则不满足时抛出的异常，Message 即给调用方的提示
    /// </summary>
    public class ExecptionCustom : Exception
    {
        public ExecptionCustom(string message)
            : base(message)
        {
        }
    }
}

/*
 * An exception that carries only a message, so catchers can tell it apart by its type.
 */
using System;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 余额不足：业务已完成，只需提示
    /// </summary>
    public class ExceptionEnoughCash : Exception
    {
        public ExceptionEnoughCash(string message)
            : base(message)
        {
        }
    }
}

/*
 * An exception that carries an error code beside its message; msg repeats the base Message, and
 * both properties are set only in the constructor.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 白联接口的业务错误：带错误码
    /// </summary>
    public class CybeNixException : Exception
    {
        public CybeNixException(string msg, string code)
            : base(msg)
        {
            this.msg = msg;
            this.code = code;
        }

        public string msg { get; private set; }

        public string code { get; private set; }
    }
}

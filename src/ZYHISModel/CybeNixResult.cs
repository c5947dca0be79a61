/*
 * Generic response envelope. Succeed sets code to "0" and clears msg, and its overload also stores
 * data. Error stores a message and code but leaves data as it was.
 */
namespace ZYHISModel
{
    /// <summary>
    /// 白联接口的 JSON 应答：code 为 "0" 表示成功，否则为错误码，msg 为错误说明
    /// </summary>
    public class CybeNixResult<T>
    {
        public string code { get; set; }

        public string msg { get; set; }

        public T data { get; set; }

        public void Succeed()
        {
            code = "0";
            msg = "";
        }

        public void Succeed(T value)
        {
            Succeed();
            data = value;
        }

        public void Error(string message, string errorCode)
        {
            code = errorCode;
            msg = message;
        }
    }
}

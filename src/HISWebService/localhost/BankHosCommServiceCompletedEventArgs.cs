/*
 * Carries the results of a finished asynchronous BankHosCommService call. The results array holds
 * the return value at index 0 and ReturnStr at index 1.
 */
namespace HISWebService.localhost
{
    /// <summary>
    /// BHService.BankHosCommService 异步调用完成时的参数（客户端代理）：返回值与输出参数 ReturnStr
    /// </summary>
    public class BankHosCommServiceCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        internal BankHosCommServiceCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <summary>
        /// 返回值
        /// </summary>
        public string Result
        {
            get
            {
                // Throws instead of returning if the call was cancelled or failed, wrapping the
                // error; ReturnStr checks the same way before reading index 1.
                this.RaiseExceptionIfNecessary();
                return (string)this.results[0];
            }
        }

        /// <summary>
        /// 输出参数 ReturnStr
        /// </summary>
        public string ReturnStr
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (string)this.results[1];
            }
        }
    }
}

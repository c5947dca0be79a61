/*
 * Abstract base for request and response forms: it holds a result flag, an error message, an
 * outpatient code, a card type (1 by default) and a user id. Subclasses must supply Reset and
 * Validate.
 */
using ZYHISBLLMZSK;

namespace HISWebService
{
    public abstract class WebServiceXmlForm
    {

        /// <summary>
        /// 构造函数
        /// </summary>
        public WebServiceXmlForm()
        {
            CardType = 1;
        }

        #region common
        //方法的成功或失败标志 0成功，1失败,2校验失败 
        public string ResultFlag { get; set; }

        //错误消息
        public string ErrMsg { get; set; }

        //门诊号
        public string OutPatCode { get; set; }

        //默认  为一代卡
        public int CardType { get; set; }

        public string UserSysId { get; set; }

        //重置成功和错误消息

        protected abstract void Reset();



        protected abstract string Validate();

        #endregion

    }
}

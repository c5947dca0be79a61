/*
 * Queues a text message in the outgoing message table through the phone-message data access,
 * returning whether the row was written.
 */
using ZYHISDAL.COMM;
using ZYHISModel;
using ZYHISModel.Message;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 手机短信：写入待发短信表（PHONE_MESSAGE），由短信平台发出
    /// </summary>
    public class SendPhoneMessageBLL : AbstractBLL
    {
        public SendPhoneMessageBLL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 给医生发一条短信（立即发）
        /// </summary>
        public bool SendPhoneMessageToDoc(string telphone, string content)
        {
            // The expected send time equals the creation time, so the message is due at once. The
            // source is always the registration label, and hisDataObj must be non-null.
            return GetDALInstance<IPhoneMessageDAL>().InsertPhoneMessage(new PhoneMessageModel
            {
                MessageContent = content, SendPhonenum = telphone, Sourse = "挂号", ExpectTime = hisDataObj.DateTimeNow, CreateTime = hisDataObj.DateTimeNow
            });
        }
    }
}

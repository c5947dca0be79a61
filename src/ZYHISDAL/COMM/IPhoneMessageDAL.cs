/*
 * Contract for queuing one phone text message and reporting whether it was stored.
 */
using ZYHISModel.Message;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 待发手机短信（表 PHONE_MESSAGE）
    /// </summary>
    public interface IPhoneMessageDAL
    {
        bool InsertPhoneMessage(PhoneMessageModel phoneMessage);
    }
}

/*
 * Inserts a PHONE_MESSAGE row and writes the id that Insert returns back onto the model. Success
 * means that id is positive.
 */
using ZYHISModel.Message;
using ZYUtilTools;

namespace ZYHISDAL.COMM
{
    public class PhoneMessageDAL : AbstractDAL, IPhoneMessageDAL
    {
        public PhoneMessageDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public bool InsertPhoneMessage(PhoneMessageModel phoneMessage)
        {
            phoneMessage.PhoneMessageId = Insert("PHONE_MESSAGE", phoneMessage);
            return phoneMessage.PhoneMessageId > 0;
        }
    }
}

/*
 * Picks a card number codec by length. This class is also the plain codec, returning numbers
 * unchanged in both directions.
 */
using System.Data;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 按卡号长度取卡号解密实体：长度与某有效卡类型（OUT_CARD_TYPE.CARD_LENGTH）相同的是明文卡号，本类原样返回；
    /// 其他为加密卡号（明文卡号各位移位、末尾加一位校验位，至少 2 位），用白联卡规则解密，不合规则的 Decrypt 给 ""
    /// </summary>
    public class CardNoEncryptFactoryBL : ICardNoEncrypt
    {
        public static ICardNoEncrypt CreateCardNoEncrypt(int cardNoLength)
        {
            // A card type counts only if its length matches and FLAG_INVALID is 0. The filter runs
            // on a copy of the cached table.
            DataTable cardTypes = DictCache.GetDictCache(HisDictType.HIS_DICT_OUT_CARD_TYPE).Copy();
            if (cardTypes.Select("CARD_LENGTH = " + cardNoLength + " AND FLAG_INVALID = 0").Length > 0)
            {
                return new CardNoEncryptFactoryBL();
            }
            return new CardNoEncryptForMobile();
        }

        public string Encrypt(string cardNo)
        {
            return cardNo;
        }

        public string Decrypt(string encryptedCardNo)
        {
            return encryptedCardNo;
        }
    }
}

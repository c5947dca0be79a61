/*
 * Reversible card number codec. Encrypt shifts digits by a repeating key and appends a check
 * digit; Decrypt removes that digit, shifts back and verifies it.
 */
using System.Linq;
using System.Text;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 移动端（白联卡）卡号加密：第 i 位数字加密钥第 i 位后取个位，字母不变，末尾加一位校验位（原卡号各位数字之和的个位）
    /// </summary>
    public class CardNoEncryptForMobile : ICardNoEncrypt
    {
        private const string Key = "7315";

        public string Encrypt(string cardNo)
        {
            if (string.IsNullOrEmpty(cardNo))
            {
                return "";
            }
            return Shift(cardNo, 1) + CheckDigit(cardNo);
        }

        public string Decrypt(string encryptedCardNo)
        {
            // Empty input, a single character, or any character that is not a letter or digit
            // yields "".
            if (string.IsNullOrEmpty(encryptedCardNo) || encryptedCardNo.Length < 2 || !encryptedCardNo.All(char.IsLetterOrDigit))
            {
                return "";
            }
            string cardNo = Shift(encryptedCardNo.Substring(0, encryptedCardNo.Length - 1), -1);
            return encryptedCardNo[encryptedCardNo.Length - 1] == CheckDigit(cardNo) ? cardNo : "";
        }

        private static string Shift(string value, int direction)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                // A digit d at position i becomes (d + k) mod 10, where k is the key digit at i
                // mod 4. The +10 keeps the value non-negative when shifting back, e.g. 2 − 7 + 10
                // gives 5.
                sb.Append(c >= '0' && c <= '9' ? (char)('0' + ((c - '0') + direction * (Key[i % Key.Length] - '0') + 10) % 10) : c);
            }
            return sb.ToString();
        }

        private static char CheckDigit(string cardNo)
        {
            // Letters are ignored, e.g. "A12" sums to 3 and gives check digit '3'.
            return (char)('0' + cardNo.Where(c => c >= '0' && c <= '9').Sum(c => c - '0') % 10);
        }
    }
}

namespace ZYHISBLLComm
{
    /// <summary>
    /// 卡号加密、解密
    /// </summary>
    public interface ICardNoEncrypt
    {
        string Encrypt(string cardNo);

        /// <summary>
        /// 解密；不符合加密规则时为 ""
        /// </summary>
        string Decrypt(string encryptedCardNo);
    }
}

namespace ZYHISBLLComm
{
    /// <summary>
    /// 按卡号长度取卡号解密实体
    /// </summary>
    public static class CardNoEncryptFactoryBL
    {
        /// <summary>
        /// 加密卡号（明文卡号各位移位、末尾加一位校验位，至少 2 位）用白联卡规则解密；
        /// 不足 2 位的不是加密卡号，其解密实体的 Decrypt 给 ""
        /// </summary>
        public static ICardNoEncrypt CreateCardNoEncrypt(int cardNoLength)
        {
            return new CardNoEncryptForMobile();
        }
    }
}

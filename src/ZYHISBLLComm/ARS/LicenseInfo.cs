/*
 * Data part of the GetLicense reply, holding only the license string.
 */
namespace ZYHISBLLComm.ARS
{
    /// <summary>
    /// 预约平台发给账户的许可号
    /// </summary>
    public class LicenseInfo
    {
        public string license { get; set; }
    }
}

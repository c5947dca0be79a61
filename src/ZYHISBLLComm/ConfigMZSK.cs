namespace ZYHISBLLComm
{
    /// <summary>
    /// 读 Config/ConfigMZSK.xml
    /// </summary>
    public static class ConfigMZSK
    {
        public static string GetConfigValueForValue(string section, string key)
        {
            return ConfigFile.Read("ConfigMZSK", section, key);
        }
    }
}

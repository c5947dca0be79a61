namespace ZYHISBLLComm
{
    /// <summary>
    /// 读 Config/ConfigDrug.xml
    /// </summary>
    public static class ConfigDrug
    {
        public static string GetConfigValueForValue(string section, string key)
        {
            return ConfigFile.Read("ConfigDrug", section, key);
        }
    }
}

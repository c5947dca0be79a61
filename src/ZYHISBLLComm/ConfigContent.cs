namespace ZYHISBLLComm
{
    /// <summary>
    /// 读 Config/ConfigContent.xml 的 Content 节
    /// </summary>
    public static class ConfigContent
    {
        public static string GetConfigValue(string key)
        {
            return ConfigFile.Read("ConfigContent", "Content", key);
        }
    }
}

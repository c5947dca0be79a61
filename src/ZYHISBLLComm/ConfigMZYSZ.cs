/*
 * Reads one key of a section from Config/ConfigMZYSZ.xml; anything missing gives "".
 */
namespace ZYHISBLLComm
{
    /// <summary>
    /// 读 Config/ConfigMZYSZ.xml
    /// </summary>
    public static class ConfigMZYSZ
    {
        public static string GetConfigValueForValue(string section, string key)
        {
            return ConfigFile.Read("ConfigMZYSZ", section, key);
        }
    }
}

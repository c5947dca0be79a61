/*
 * Reads one key of a section from Config/ConfigZYYSZ.xml; anything missing gives "".
 */
namespace ZYHISBLLComm
{
    /// <summary>
    /// 读 Config/ConfigZYYSZ.xml
    /// </summary>
    public static class ConfigZYYSZ
    {
        public static string GetConfigValueForValue(string section, string key)
        {
            return ConfigFile.Read("ConfigZYYSZ", section, key);
        }
    }
}

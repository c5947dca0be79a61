/*
 * Reads one key of a section from Config/ConfigPip.xml; anything missing gives "".
 */
namespace ZYHISBLLComm
{
    /// <summary>
    /// 读 Config/ConfigPip.xml
    /// </summary>
    public static class ConfigPip
    {
        public static string GetConfigValueForValue(string section, string key)
        {
            return ConfigFile.Read("ConfigPip", section, key);
        }
    }
}

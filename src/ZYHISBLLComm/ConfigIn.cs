/*
 * Reads one key of a section from Config/ConfigIn.xml; anything missing gives "".
 */
namespace ZYHISBLLComm
{
    /// <summary>
    /// 读 Config/ConfigIn.xml
    /// </summary>
    public static class ConfigIn
    {
        public static string GetConfigValueForValue(string section, string key)
        {
            return ConfigFile.Read("ConfigIn", section, key);
        }
    }
}

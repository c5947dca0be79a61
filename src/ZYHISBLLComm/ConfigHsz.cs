/*
 * Reads one key of a section from Config/ConfigHsz.xml; anything missing gives "".
 */
namespace ZYHISBLLComm
{
    /// <summary>
    /// 读 Config/ConfigHsz.xml
    /// </summary>
    public static class ConfigHsz
    {
        public static string GetConfigValueForValue(string section, string key)
        {
            return ConfigFile.Read("ConfigHsz", section, key);
        }
    }
}

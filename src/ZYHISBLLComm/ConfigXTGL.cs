/*
 * Reads one key of a section from Config/ConfigXTGL.xml; anything missing gives "".
 */
namespace ZYHISBLLComm
{
    /// <summary>
    /// 读 Config/ConfigXTGL.xml
    /// </summary>
    public static class ConfigXTGL
    {
        public static string GetConfigValueForValue(string section, string key)
        {
            return ConfigFile.Read("ConfigXTGL", section, key);
        }
    }
}

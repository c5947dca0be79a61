/*
 * Thin wrappers that fix the file name to ConfigDrug and pass everything on to ConfigFile.
 */
namespace ZYHISBLLComm
{
    /// <summary>
    /// 读 Config/ConfigDrug.xml
    /// </summary>
    public static class ConfigDrug
    {
        /// <summary>
        /// A missing file, section or key yields "".
        /// </summary>
        public static string GetConfigValueForValue(string section, string key)
        {
            return ConfigFile.Read("ConfigDrug", section, key);
        }

        /// <summary>
        /// 一节的全部键值，没有此节时为 null
        /// </summary>
        public static System.Collections.Generic.IDictionary<string, string> GetConfigValue(string section)
        {
            return ConfigFile.ReadSection("ConfigDrug", section);
        }

        /// <summary>
        /// 改写一节中各键的值
        /// </summary>
        public static bool ModiConfigValueForConfigName(string section, System.Collections.Generic.IDictionary<string, string> values)
        {
            // Returns false when the file or section is missing; otherwise the file is saved.
            return ConfigFile.WriteSection("ConfigDrug", section, values);
        }
    }
}

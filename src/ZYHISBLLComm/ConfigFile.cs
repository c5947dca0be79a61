using System;
using System.IO;
using System.Xml;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 读 Config/&lt;名称&gt;.xml：&lt;Config&gt;&lt;节&gt;&lt;键&gt;值&lt;/键&gt;&lt;/节&gt;&lt;/Config&gt;；没有的节或键为 ""
    /// </summary>
    public static class ConfigFile
    {
        public static string Read(string name, string section, string key)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", name + ".xml");
            if (!File.Exists(path))
            {
                return "";
            }
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);
            XmlNode node = doc.SelectSingleNode("/Config/" + section + "/" + key);
            return node == null ? "" : node.InnerText;
        }
    }
}

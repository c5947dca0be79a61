/*
 * Resolves Config/<name>.xml under the application base directory and loads it fresh on every
 * call. Because nothing is cached, edits to the file take effect on the next call. Section and key
 * are joined into an absolute XPath under /Config. Read, ReadSection and WriteSection each report
 * a missing file the same way they report a missing node.
 */
using System;
using System.Collections.Generic;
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
            XmlDocument doc = Load(name);
            // Section and key become XPath steps, so each must be a valid element name or
            // SelectSingleNode throws.
            XmlNode node = doc == null ? null : doc.SelectSingleNode("/Config/" + section + "/" + key);
            return node == null ? "" : node.InnerText;
        }

        /// <summary>
        /// 一节的全部键值，没有此节时为 null
        /// </summary>
        public static IDictionary<string, string> ReadSection(string name, string section)
        {
            XmlDocument doc = Load(name);
            XmlNode node = doc == null ? null : doc.SelectSingleNode("/Config/" + section);
            if (node == null)
            {
                return null;
            }
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (XmlNode child in node.SelectNodes("*"))
            {
                // When a child name repeats, the last value wins.
                values[child.Name] = child.InnerText;
            }
            return values;
        }

        /// <summary>
        /// 改写一节中各键的值（没有的键加上）并存回文件；没有此节时返回 false
        /// </summary>
        public static bool WriteSection(string name, string section, IDictionary<string, string> values)
        {
            XmlDocument doc = Load(name);
            XmlNode node = doc == null ? null : doc.SelectSingleNode("/Config/" + section);
            if (node == null)
            {
                return false;
            }
            foreach (KeyValuePair<string, string> value in values)
            {
                // Updates the existing direct child, or appends a new element at the end of the
                // section.
                XmlNode child = node.SelectSingleNode(value.Key) ?? node.AppendChild(doc.CreateElement(value.Key));
                child.InnerText = value.Value;
            }
            // The whole document is written back, replacing the file.
            doc.Save(FilePath(name));
            return true;
        }

        private static string FilePath(string name)
        {
            return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", name + ".xml");
        }

        private static XmlDocument Load(string name)
        {
            // A missing file gives null here, which callers turn into "", null or false.
            if (!File.Exists(FilePath(name)))
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources referenced from the file are not fetched.
            doc.XmlResolver = null;
            doc.Load(FilePath(name));
            return doc;
        }
    }
}

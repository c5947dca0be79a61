/*
 * Turns an object into an XML document and back using reflection. ToXML writes one child element
 * per public property, named after it and holding its value as text, under a root named after the
 * runtime type. FromXML reads that shape back, matching children to properties by name.
 */
using System.Xml;

namespace ZYUtilTools
{
    /// <summary>
    /// 模型与 XML 互转：&lt;类名&gt;&lt;属性&gt;值&lt;/属性&gt;…&lt;/类名&gt;
    /// </summary>
    public static class ModelXml
    {
        public static XmlDocument ToXML(this object model)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement(model.GetType().Name);
            doc.AppendChild(root);
            foreach (System.Reflection.PropertyInfo p in model.GetType().GetProperties())
            {
                XmlElement node = doc.CreateElement(p.Name);
                // A null property value becomes an empty element, which FromXML skips when
                // reading.
                node.InnerText = System.Convert.ToString(p.GetValue(model));
                root.AppendChild(node);
            }
            return doc;
        }

        /// <summary>
        /// 由节点的同名子节点填模型的属性；没有的或为空的子节点保留默认值
        /// </summary>
        public static T FromXML<T>(XmlNode node) where T : new()
        {
            T model = new T();
            foreach (System.Reflection.PropertyInfo p in typeof(T).GetProperties())
            {
                XmlNode child = node.SelectSingleNode(p.Name);
                if (p.CanWrite && child != null && child.InnerText != "")
                {
                    // Unwraps Nullable so that, for example, an int? property parses its text as
                    // int.
                    System.Type type = System.Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                    // ToXML writes booleans as "True" or "False", so the lowercase comparison is
                    // what lets them read back; "1" is also accepted as true.
                    p.SetValue(model, type == typeof(bool) ? child.InnerText == "1" || child.InnerText.ToLower() == "true"
                        : type.IsEnum ? System.Enum.Parse(type, child.InnerText)
                        : System.Convert.ChangeType(child.InnerText, type));
                }
            }
            return model;
        }
    }
}

using System.Xml;

namespace ZYUtilTools
{
    /// <summary>
    /// 模型转 XML：&lt;类名&gt;&lt;属性&gt;值&lt;/属性&gt;…&lt;/类名&gt;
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
                node.InnerText = System.Convert.ToString(p.GetValue(model));
                root.AppendChild(node);
            }
            return doc;
        }
    }
}

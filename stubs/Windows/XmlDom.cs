// Stand-in for the Windows Runtime XML DOM (Windows.Data.Xml.Dom), kept on System.Xml: the members
// the toast code calls.
namespace Windows.Data.Xml.Dom
{
    public interface IXmlNode
    {
    }

    public class XmlElement : IXmlNode
    {
        internal readonly System.Xml.XmlElement Node;

        internal XmlElement(System.Xml.XmlElement node)
        {
            Node = node;
        }

        public void SetAttribute(string attributeName, string attributeValue)
        {
            Node.SetAttribute(attributeName, attributeValue);
        }

        public string GetAttribute(string attributeName)
        {
            return Node.GetAttribute(attributeName);
        }
    }

    public class XmlNodeList
    {
        private readonly System.Xml.XmlNodeList m_Nodes;

        internal XmlNodeList(System.Xml.XmlNodeList nodes)
        {
            m_Nodes = nodes;
        }

        public uint Count => (uint)m_Nodes.Count;

        public IXmlNode Item(uint index)
        {
            var node = m_Nodes[(int)index] as System.Xml.XmlElement;
            return node == null ? null : new XmlElement(node);
        }
    }

    public class XmlDocument
    {
        private readonly System.Xml.XmlDocument m_Doc = new System.Xml.XmlDocument();

        public void LoadXml(string xml)
        {
            m_Doc.LoadXml(xml);
        }

        public string GetXml()
        {
            return m_Doc.OuterXml;
        }

        public XmlNodeList GetElementsByTagName(string tagName)
        {
            return new XmlNodeList(m_Doc.GetElementsByTagName(tagName));
        }
    }
}

// Part of the plain stand-in of the Windows Runtime: the XML DOM of Windows.Data.Xml.Dom, over System.Xml.
using System.Collections.Generic;
using System.Linq;
using Sx = System.Xml;

namespace Windows.Data.Xml.Dom
{
    public interface IXmlNode
    {
        string InnerText { get; set; }
        IXmlNode AppendChild(IXmlNode newChild);
    }

    /// <summary>A node of the DOM: a wrapper over a System.Xml node.</summary>
    public class XmlNode : IXmlNode
    {
        internal readonly Sx.XmlNode Inner;

        internal XmlNode(Sx.XmlNode inner) { Inner = inner; }

        public string InnerText { get => Inner.InnerText; set => Inner.InnerText = value; }

        public IXmlNode AppendChild(IXmlNode newChild)
        {
            Inner.AppendChild(((XmlNode)newChild).Inner);
            return newChild;
        }

        public IXmlNode SelectSingleNode(string xpath) => Inner.SelectSingleNode(xpath) is Sx.XmlNode n ? new XmlNode(n) : null;
    }

    public sealed class XmlDocument : XmlNode
    {
        public XmlDocument() : base(new Sx.XmlDocument()) { }

        private Sx.XmlDocument Doc => (Sx.XmlDocument)Inner;

        public void LoadXml(string xml) => Doc.LoadXml(xml);
        public XmlElement CreateElement(string tagName) => new XmlElement(Doc.CreateElement(tagName));
        public XmlText CreateTextNode(string data) => new XmlText(Doc.CreateTextNode(data));
        /// <summary>
        /// Each item here is a plain XmlNode, so casting one to XmlElement throws
        /// InvalidCastException in this stub, unlike the Windows Runtime, where element items can
        /// be cast to XmlElement.
        /// </summary>
        public XmlNodeList GetElementsByTagName(string tagName) => new XmlNodeList(Doc.GetElementsByTagName(tagName).Cast<Sx.XmlNode>().Select(n => new XmlNode(n)));
    }

    public sealed class XmlElement : XmlNode
    {
        internal XmlElement(Sx.XmlElement inner) : base(inner) { }
        public void SetAttribute(string attributeName, string attributeValue) => ((Sx.XmlElement)Inner).SetAttribute(attributeName, attributeValue);
    }

    public sealed class XmlText : XmlNode
    {
        internal XmlText(Sx.XmlText inner) : base(inner) { }
    }

    public sealed class XmlNodeList : List<IXmlNode>
    {
        internal XmlNodeList(IEnumerable<IXmlNode> nodes) : base(nodes) { }
    }
}

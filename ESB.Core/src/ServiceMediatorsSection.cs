/*
 * The mediators of a service: its XSLT resource holds named stylesheets, each one a mediator that
 * CreateMessage transforms messages with.
 *   <mediators>
 *     <add name="preprocessor"><xsl:stylesheet ...>...</xsl:stylesheet></add>
 *   </mediators>
 */
using System;
using System.Configuration;
using System.IO;
using System.Xml;
using System.Xml.Xsl;

namespace ESB
{
    public sealed class ServiceMediatorsSection : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public MediatorElementCollection Mediators
        {
            get { return (MediatorElementCollection)base[""]; }
        }

        /// <summary>
        /// Reads the mediators from a service's XSLT resource; an empty resource has none.
        /// </summary>
        public static MediatorElementCollection GetMediators(string xslt)
        {
            ServiceMediatorsSection section = new ServiceMediatorsSection();
            if (!String.IsNullOrEmpty(xslt))
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(xslt)))
                {
                    reader.MoveToContent();
                    section.DeserializeSection(reader);
                }
            }
            return section.Mediators;
        }
    }

    public class MediatorElementCollection : AnyElementCollection<MediatorElement>
    {
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((MediatorElement)element).Name;
        }
    }

    /// <summary>
    /// One mediator: its name, its stylesheet and the arguments of its transformation
    /// </summary>
    public class MediatorElement : ConfigurationElement
    {
        private string _xslt;
        private XsltArgumentList2 _xsltArgumentList2 = new XsltArgumentList2();

        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get { return (string)base["name"]; }
            set { base["name"] = value; }
        }

        public string Xslt
        {
            get { return _xslt; }
            set { _xslt = value; }
        }

        public XsltArgumentList2 XsltArgumentList2
        {
            get { return _xsltArgumentList2; }
        }

        protected override bool OnDeserializeUnrecognizedElement(string elementName, XmlReader reader)
        {
            _xslt = reader.ReadOuterXml();
            return true;
        }
    }

    /// <summary>
    /// The parameters of a mediator's transformation
    /// </summary>
    public class XsltArgumentList2
    {
        private XsltArgumentList _list = new XsltArgumentList();

        public XsltArgumentList GetXsltArgumentList
        {
            get { return _list; }
        }

        public object GetParam(string name, string namespaceUri)
        {
            return _list.GetParam(name, namespaceUri);
        }

        public object RemoveParam(string name, string namespaceUri)
        {
            return _list.RemoveParam(name, namespaceUri);
        }

        public void AddParam(string name, string namespaceUri, object parameter)
        {
            _list.AddParam(name, namespaceUri, parameter);
        }
    }
}

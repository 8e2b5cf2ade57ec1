/*
 * Holds a JobTrackID string and writes it into a print ticket as a parameter initialisation named
 * with the Ralvirix prefix. The constructor starts from an empty print ticket, UpdateXmlDocument
 * inserts or rewrites the parameter from Option, and GetFeatureNode and RemoveFeatureNode find and
 * detach the same parameter in a ticket document passed to them.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Printing;
using Ralvirix.Pslib.Ptpc.RalvirixFeature;

namespace Ralvirix.Pslib.Ptpc
{
    class JobTrackIDTicket : RalvirixFeaturePrintTicket
    {
        static string KEYWORD = "JobTrackID";

        /// <summary>
        /// Null means there is nothing to write, and UpdateXmlDocument then leaves the document
        /// untouched.
        /// </summary>
        public string Option { get; set; }

        public JobTrackIDTicket(Stream pt_stream) : base(pt_stream)
        {
            // Any document already in _xmlDocPT is replaced by a fresh empty ticket, and nm is
            // rebuilt against it so later XPath prefixes resolve in this document.
            _xmlDocPT = new XmlDocument();
            _xmlDocPT.PreserveWhitespace = true;
            _xmlDocPT.LoadXml(EMPTY_PRINTTICKET_STRING);
            nm = new NamespaceManager(_xmlDocPT);
        }

        protected override void UpdateXmlDocument()
        {
            if (null == Option)
                return;

            StringBuilder builder = new StringBuilder();
            builder.Append(PARAMETER_INIT_TAG);
            builder.AppendFormat(NAME_ATTR_FORMAT, nm.ralvirix_prefix, KEYWORD);
            XmlNode node = _xmlDocPT.DocumentElement.SelectSingleNode(builder.ToString(), nm.namespace_manager);

            // An existing parameter keeps its element and only the text of its value child
            // changes, so repeated updates do not add a second parameter.
            if (node != null && node is XmlElement)
            {
                XmlNode oldnode = node.SelectSingleNode(VALUE_TAG, nm.namespace_manager);

                (oldnode as XmlElement).InnerText = Option;
            }
            else
            {
                // Otherwise a new parameter is built with a value child typed as an XML Schema
                // string and appended as the last child of the root.
                XmlElement newnode = _xmlDocPT.CreateElement(PARAMETER_INIT_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                newnode.SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, KEYWORD));
                XmlElement value = _xmlDocPT.CreateElement(VALUE_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                value.SetAttribute(TYPE_ATTR, "http://www.w3.org/2001/XMLSchema-instance", XSD_STRING_VALUE);
                value.InnerText = Option;
                newnode.AppendChild(value);

                _xmlDocPT.DocumentElement.AppendChild(newnode);
            }
        }

        protected override XmlNode GetFeatureNode(XmlDocument printTicket)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("/");
            builder.Append(PRINTTICKET_TAG);
            builder.Append("/");
            builder.Append(PARAMETER_INIT_TAG);
            builder.AppendFormat(NAME_ATTR_FORMAT, nm.ralvirix_prefix, KEYWORD);

            return printTicket.DocumentElement.SelectSingleNode(builder.ToString(), nm.namespace_manager);
        }

        internal override void RemoveFeatureNode(XmlDocument xmldoc_pt)
        {
            XmlNode node = GetFeatureNode(xmldoc_pt);
            if (null != node)
            {
                // The absolute path only matches a parameter directly under the root, which is why
                // RemoveChild on DocumentElement can detach it.
                xmldoc_pt.DocumentElement.RemoveChild(node);
            }
        }
    }
}

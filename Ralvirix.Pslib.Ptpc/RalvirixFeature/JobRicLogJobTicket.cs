/*
 * Reads and writes the RicUserCode string property of the JobRicLogJob feature in the print ticket
 * XML held by the base class. The constructor builds the feature's XPath, calls CreateFeatureNode,
 * then loads the current value into RicUserCode. UpdateXmlDocument, the base class override,
 * writes the property back. It overwrites the text of an existing Value element, or appends a new
 * Feature/Option/ScoredProperty/Value subtree when the property node cannot be found.
 */
namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    using System;
    using System.IO;
    using System.Windows.Xps.Packaging;
    using System.Xml;

    internal class JobRicLogJobTicket : RalvirixFeaturePrintTicket
    {
        private static string KEYWORD = "JobRicLogJob";
        private static string RICUSERCODE = "RicUserCode";

        public string RicUserCode
        {
            get;
            set;
        }

        public JobRicLogJobTicket(Stream pt_stream) : base(pt_stream)
        {
            this.FEATURE_PATH = CreateFeaturePath(nm.ralvirix_prefix, KEYWORD);
            CreateFeatureNode();
            // Must run after FEATURE_PATH is set, because the lookup query is built from it.
            SetUserCode();
        }

        private void SetUserCode()
        {
            // Defaults to an empty string, so a ticket without the property reads as "" rather
            // than null.
            this.RicUserCode = "";

            // The query is FEATURE_PATH/Option/ScoredProperty plus a name filter built from
            // NAME_ATTR_FORMAT with the ralvirix prefix and "RicUserCode".
            string xpathQuery = FEATURE_PATH + "/" +
            OPTION_TAG + "/" +
            SCORED_PROPERTY_TAG +
            String.Format(NAME_ATTR_FORMAT, nm.ralvirix_prefix, RICUSERCODE);

            XmlNode ricUserCode = this._xmlDocPT.DocumentElement.SelectSingleNode(xpathQuery, nm.namespace_manager);
            if (ricUserCode != null)
            {
                this.RicUserCode = ricUserCode.InnerText;
            }
        }

        protected override void UpdateXmlDocument()
        {

            if (_xmlDocPT != null)
            {
                string query = FEATURE_PATH + "/" +
                OPTION_TAG + "/" +
                SCORED_PROPERTY_TAG +
                String.Format(NAME_ATTR_FORMAT, nm.ralvirix_prefix, RICUSERCODE);

                XmlNode ricUserCode = _xmlDocPT.DocumentElement.SelectSingleNode(query, nm.namespace_manager);
                if (ricUserCode != null)
                {
                    // Only the Value child's text is replaced, so the existing element and its
                    // type attribute stay in place.
                    string value = this.RicUserCode;
                    XmlNode valueNode = ricUserCode.SelectSingleNode(VALUE_TAG, nm.namespace_manager);
                    if (valueNode != null)
                    {
                        valueNode.InnerText = value;
                    }
                }
                else
                {
                    // The property node was not found, so a complete new feature subtree is built
                    // from the current RicUserCode.
                    Append();
                }
            }
            else
            {
                Append();
            }
        }

        private void Append()
        {
            // A null or empty code adds nothing, so clearing RicUserCode never creates the
            // feature.
            if (!String.IsNullOrEmpty(RicUserCode))
            {
                // Feature
                XmlElement featureElement = _xmlDocPT.CreateElement(FEATURE_TAG, nm.psf_ns);
                featureElement.SetAttribute(NAME_ATTR, String.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, KEYWORD));

                //OPTION
                XmlElement optionElement = _xmlDocPT.CreateElement(OPTION_TAG, nm.psf_ns);

                // Property
                XmlElement ricUserCodeElement = _xmlDocPT.CreateElement(SCORED_PROPERTY_TAG, nm.psf_ns);
                ricUserCodeElement.SetAttribute(NAME_ATTR, String.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, RICUSERCODE));

                // Value element.
                XmlElement valueElement1 = _xmlDocPT.CreateElement(VALUE_TAG, nm.psf_ns);
                // Marks the value as an XML Schema string through a type attribute in the xsi
                // namespace, the same shape the other tickets write for string properties.
                valueElement1.SetAttribute(TYPE_ATTR, nm.xsi_ns, XSD_STRING_VALUE);
                valueElement1.InnerText = RicUserCode;

                ricUserCodeElement.AppendChild(valueElement1);

                // Append the new property.
                optionElement.AppendChild(ricUserCodeElement);
                featureElement.AppendChild(optionElement);
                // The new feature becomes the last child of the ticket's root element.
                _xmlDocPT.DocumentElement.AppendChild(featureElement);
            }
        }
    }
}

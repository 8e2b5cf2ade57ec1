/*
 * Reads and writes the vendor JobDuplexAllDocumentsDirection feature of a print ticket. The
 * constructor loads the ticket, trims the document to just this feature with CreateFeatureNode,
 * and parses the selected option into Option. Callers may then change Option, and GetXmlStream
 * calls UpdateXmlDocument to write it back as a prefixed option name. Writing also clears the
 * JobDuplexAllDocumentsContiguously feature when the lookup in DeletePublicDuplexing finds it.
 */
using System.IO;
using System.Xml;

namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    /// <summary>
    /// Xml (例)
    /// <psf:Feature name="ns0000:JobDuplexAllDocumentsDirection">
    /// <psf:Option name="ns0000:BothFaceThree"/>
    /// </psf:Feature>
    /// </summary>
    class JobDuplexAllDocumentsDirectionTicket : RalvirixFeaturePrintTicket
    {
        private static string KEYWORD = "JobDuplexAllDocumentsDirection";

        public JobDuplexAllDocumentsDirection? Option { get; set; }

        public JobDuplexAllDocumentsDirectionTicket(Stream pt_stream)
            : base(pt_stream)
        {
            FEATURE_PATH = CreateFeaturePath(nm.ralvirix_prefix, KEYWORD);
            // FEATURE_PATH has to be assigned first because CreateFeatureNode looks the feature up
            // by it before stripping the rest of the ticket.
            CreateFeatureNode();
            SetJobDuplexAllDocumentsDirection();

        }

        private void SetJobDuplexAllDocumentsDirection()
        {
            // Option is reset first, so a ticket without this feature, or with an option name the
            // enum does not define, ends up with null.
            Option = null;

            XmlNode optionNode = _xmlDocPT.DocumentElement.SelectSingleNode(FEATURE_PATH + "/" + OPTION_TAG, nm.namespace_manager);
            if (optionNode != null)
            {
                string name = ((XmlElement)optionNode).GetAttribute(NAME_ATTR);
                Option = (JobDuplexAllDocumentsDirection?)GetEnumValue(typeof(JobDuplexAllDocumentsDirection), name);
            }
        }

        protected override void UpdateXmlDocument()
        {
            if (this._xmlDocPT == null)
            {
                return;
            }

            XmlNode optionNode = this._xmlDocPT.DocumentElement.SelectSingleNode(
                FEATURE_PATH + "/" + OPTION_TAG, nm.namespace_manager);
            // An existing option element is rewritten in place; with Option null, the formatted
            // name is just the prefix followed by a colon.
            if (optionNode != null && optionNode is XmlElement)
            {
                ((XmlElement)optionNode).SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, Option));
            }
            else
            {
                // With no existing option element, a new Feature and Option pair is appended only
                // when Option has a value, so an unset option adds nothing.
                if (!IsChanged())
                {
                    return;
                }

                // Both elements are created in the print schema framework namespace, the same one
                // EMPTY_PRINTTICKET_STRING binds to the psf prefix.
                XmlElement featureElement = this._xmlDocPT.CreateElement(FEATURE_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                featureElement.SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, KEYWORD));
                XmlElement optionElement = this._xmlDocPT.CreateElement(OPTION_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                optionElement.SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, Option));
                featureElement.AppendChild(optionElement);
                this._xmlDocPT.DocumentElement.AppendChild(featureElement);
            }

            // Runs after either branch above, including when the option already existed, but is
            // skipped when one of the early returns is taken.
            DeletePublicDuplexing(this._xmlDocPT);
        }

        private bool IsChanged()
        {
            if (Option != null)
            {
                return true;
            }
            return false;
        }

        private void DeletePublicDuplexing(XmlDocument xmldoc_pt)
        {
            string publicPDDuplexeXPath = "/" + nm.psf_prefix + "PrintTicket/" + nm.psf_prefix + "Feature[@name='" + nm.psf_prefix + "JobDuplexAllDocumentsContiguously']";
            XmlNode publicPdDuplexeNode = xmldoc_pt.DocumentElement.SelectSingleNode(publicPDDuplexeXPath, nm.namespace_manager);
            // RemoveAll strips the matched element's attributes and children but leaves the empty
            // element in the document.
            if (publicPdDuplexeNode != null)
            {
                ((XmlElement)publicPdDuplexeNode).RemoveAll();
            }
        }
    }
}

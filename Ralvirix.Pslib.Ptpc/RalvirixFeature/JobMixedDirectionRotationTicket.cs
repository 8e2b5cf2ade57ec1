/*
 * Reads and writes the vendor JobMixedDirectionRotation feature of a print ticket. The constructor
 * keeps only this feature in the loaded ticket and parses its option into Option. After callers
 * change Option, GetXmlStream runs UpdateXmlDocument. That method renames an existing option
 * element or, when Option has a value, appends a new Feature and Option pair, with both names
 * using the vendor prefix.
 */
using System.IO;
using System.Xml;

namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    /// <summary>
    /// Xml (例)
    /// <psf:Feature name="ns0000:JobMixedDirectionRotation">
    /// <psf:Option name="ns0000:ReverseDirectionOneHalfSheetAfterPrint"/>
    /// </psf:Feature>
    /// </summary>
    class JobMixedDirectionRotationTicket : RalvirixFeaturePrintTicket
    {
        private static string KEYWORD = "JobMixedDirectionRotation";

        public JobMixedDirectionRotation? Option { get; set; }

        public JobMixedDirectionRotationTicket(Stream pt_stream)
            : base(pt_stream)
        {
            FEATURE_PATH = CreateFeaturePath(nm.ralvirix_prefix, KEYWORD);
            CreateFeatureNode();
            // Needs FEATURE_PATH and the trimmed document from the two lines above.
            SetJobMixedDirectionRotation();

        }

        private void SetJobMixedDirectionRotation()
        {
            // Cleared first, so that a missing feature, or an option whose name is not in the
            // enum, leaves Option null.
            Option = null;

            XmlNode optionNode = _xmlDocPT.DocumentElement.SelectSingleNode(FEATURE_PATH + "/" + OPTION_TAG, nm.namespace_manager);
            if (optionNode != null)
            {
                string name = ((XmlElement)optionNode).GetAttribute(NAME_ATTR);
                Option = (JobMixedDirectionRotation?)GetEnumValue(typeof(JobMixedDirectionRotation), name);
            }
        }

        protected override void UpdateXmlDocument()
        {
            if (this._xmlDocPT != null)
            {
                XmlNode optionNode = this._xmlDocPT.DocumentElement.SelectSingleNode(
                    FEATURE_PATH + "/" + OPTION_TAG, nm.namespace_manager);
                // An existing option is rewritten here even if Option is null, and the method
                // returns without appending anything.
                if (optionNode != null && optionNode is XmlElement)
                {
                    ((XmlElement)optionNode).SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, Option));
                    return;
                }

            }
            if (this._xmlDocPT != null)
            {
                // Without an existing element, nothing is added unless Option holds a value.
                if (!IsChanged())
                {
                    return;
                }
                // Elements go into the print schema framework namespace, the same one
                // EMPTY_PRINTTICKET_STRING binds to the psf prefix.
                XmlElement featureElement = this._xmlDocPT.CreateElement(FEATURE_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                featureElement.SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, KEYWORD));
                XmlElement optionElement = this._xmlDocPT.CreateElement(OPTION_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                optionElement.SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, Option));
                featureElement.AppendChild(optionElement);
                this._xmlDocPT.DocumentElement.AppendChild(featureElement);

            }
        }

        private bool IsChanged()
        {
            if (Option != null)
            {
                return true;
            }
            return false;
        }

    }
}

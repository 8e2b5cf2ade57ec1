/*
 * Reads and writes the JobHolePunch feature of a print ticket. The constructor reduces the loaded
 * ticket to this feature and parses its option into Option. GetXmlStream later calls
 * UpdateXmlDocument, which either renames the existing option element or appends a new Feature and
 * Option pair. The prefix written in front of the option comes from PrefixOfJobHolePunchTicket, so
 * the None value uses the psk prefix and every other value uses the vendor prefix.
 */
using System.IO;
using System.Xml;

namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    /// <summary>
    /// Xml (例)
    /// <psf:Feature name="psk:JobHolePunch">
    /// <psf:Option name="psk:FourHolePunch"/>
    /// </psf:Feature>
    /// </summary>
    class JobHolePunchTicket : RalvirixFeaturePrintTicket
    {
        private static string KEYWORD = "JobHolePunch";

        public JobHolePunch? Option { get; set; }

        public JobHolePunchTicket(Stream pt_stream)
            : base(pt_stream)
        {
            FEATURE_PATH = CreateFeaturePath(nm.psk_prefix, KEYWORD);
            CreateFeatureNode();
            // The option lookup relies on CreateFeatureNode having kept this feature's node under
            // the root.
            SetJobHolePunchTicket();

        }

        private void SetJobHolePunchTicket()
        {
            // Starting from null means a missing feature, or an option name outside the enum,
            // leaves Option unset.
            Option = null;

            XmlNode optionNode = _xmlDocPT.DocumentElement.SelectSingleNode(FEATURE_PATH + "/" + OPTION_TAG, nm.namespace_manager);
            if (optionNode != null)
            {
                string name = ((XmlElement)optionNode).GetAttribute(NAME_ATTR);
                Option = (JobHolePunch?)GetEnumValue(typeof(JobHolePunch), name);
            }
        }

        protected override void UpdateXmlDocument()
        {
            if (this._xmlDocPT != null)
            {
                XmlNode optionNode = this._xmlDocPT.DocumentElement.SelectSingleNode(
                    FEATURE_PATH + "/" + OPTION_TAG, nm.namespace_manager);
                // When the option element exists, it is renamed in place and nothing is appended.
                if (optionNode != null && optionNode is XmlElement && IsEnabled())
                {
                    ((XmlElement)optionNode).SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, PrefixOfJobHolePunchTicket, Option));
                    return;
                }
            }
            if (this._xmlDocPT != null)
            {
                // A null Option with no existing element leaves the ticket untouched.
                if (!IsChanged())
                {
                    return;
                }
                //Jobの設定が有効であること。
                if (IsEnabled())
                {
                    // The feature keeps the psk prefix in its name even when the option beneath it
                    // gets the vendor prefix.
                    XmlElement featureElement = this._xmlDocPT.CreateElement(FEATURE_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                    featureElement.SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.psk_prefix, KEYWORD));
                    XmlElement optionElement = this._xmlDocPT.CreateElement(OPTION_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                    if (IsEnabled())
                    {
                        optionElement.SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, PrefixOfJobHolePunchTicket, Option));
                    }
                    featureElement.AppendChild(optionElement);
                    this._xmlDocPT.DocumentElement.AppendChild(featureElement);
                }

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

        private bool IsEnabled()
        {
            return true;
        }

        private string PrefixOfJobHolePunchTicket
        {
            get
            {
                // Example: Option set to None yields the psk prefix followed by None as the option
                // name, while any other value, or null, takes the vendor prefix.
                if (Option == JobHolePunch.None && Option != null)
                {
                    return nm.psk_prefix;
                }
                return nm.ralvirix_prefix;
            }
        }
    }
}

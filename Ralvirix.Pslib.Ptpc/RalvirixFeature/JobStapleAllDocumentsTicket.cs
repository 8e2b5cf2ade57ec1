/*
 * Maps the psk JobStapleAllDocuments feature of a print ticket to a nullable Option value. The
 * constructor reads the name attribute of the feature's Option element and converts it with
 * GetEnumValue. UpdateXmlDocument writes Option back, either by renaming the existing Option
 * element or by appending a new Feature/Option pair. PrefixOfJobStapleAllDocuments chooses the
 * namespace prefix written in front of the value.
 */
namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    using System.IO;
    using System.Xml;

    using Ralvirix.Pslib.Util;

    internal class JobStapleAllDocumentsTicket : RalvirixFeaturePrintTicket
    {
		private static string KEYWORD = "JobStapleAllDocuments";

        public JobStapleAllDocuments? Option
        {
            get;
            set;
        }

        public JobStapleAllDocumentsTicket(Stream pt_stream) : base(pt_stream)
        {
            FEATURE_PATH = CreateFeaturePath(nm.psk_prefix, KEYWORD);
            CreateFeatureNode();
            SetJobStapleAllDocuments();
        }

        private void SetJobStapleAllDocuments()
        {
            // Stays null when the ticket has no option, or when its name does not convert to an
            // enum member.
            Option = null;

            XmlNode node = _xmlDocPT.DocumentElement.SelectSingleNode(FEATURE_PATH+"/"+OPTION_TAG, nm.namespace_manager);
            if (node != null)
            {
                // The whole attribute text, prefix included, is handed to GetEnumValue.
                string nameValue = ((XmlElement)node).GetAttribute(NAME_ATTR);
                Option = (JobStapleAllDocuments?)GetEnumValue(typeof(JobStapleAllDocuments), nameValue);
            }
        }


        protected override void UpdateXmlDocument()
        {
            XmlNode node = (_xmlDocPT != null) ? _xmlDocPT.DocumentElement.SelectSingleNode(FEATURE_PATH + "/" + OPTION_TAG, nm.namespace_manager) : null;
            if (node != null)
            {

                // When Option is null the existing element is left untouched; it is not removed.
                if ((node is XmlElement) && (Option != null))
                {
                    ((XmlElement)node).SetAttribute(
                        NAME_ATTR, string.Format(NAME_VALUE_FORMAT, PrefixOfJobStapleAllDocuments,  Option));

                }
            }
            else
            {
                // Without a document, or with Option unset, nothing is appended. This keeps an
                // untouched ticket unchanged.
                if ((_xmlDocPT == null) || (IsChanged() == false))
                {
                    return;
                }

                // Append a new feature element

                // Create an element and set attribute
                XmlElement featureElement = this._xmlDocPT.CreateElement(FEATURE_TAG, nm.psf_ns);
                featureElement.SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.psk_prefix,KEYWORD));

                // Create an enabled element and set attribute
                XmlElement optionElement = this._xmlDocPT.CreateElement(OPTION_TAG, nm.psf_ns);
                // Writes prefix:name using the enum member's name. For example, StapleTopLeft is
                // written with the psk prefix.
                optionElement.SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT,PrefixOfJobStapleAllDocuments,  Option));

                featureElement.AppendChild(optionElement);

                // Append a new printTicket element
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
		
		/// <summary>
		/// The seven listed members use the psk prefix. Any other member falls through to the
		/// ralvirix prefix, and so does a null Option, because null matches no case.
		/// </summary>
		private string PrefixOfJobStapleAllDocuments
		{
			get
			{
				switch (Option) {
					case JobStapleAllDocuments.None:
					case JobStapleAllDocuments.StapleTopLeft:
					case JobStapleAllDocuments.StapleTopRight:
					case JobStapleAllDocuments.StapleDualTop:
					case JobStapleAllDocuments.StapleDualLeft:
					case JobStapleAllDocuments.StapleDualRight:
					case JobStapleAllDocuments.SaddleStitch:
					return nm.psk_prefix;
				}
				return nm.ralvirix_prefix;				
			}
		}
    }
}

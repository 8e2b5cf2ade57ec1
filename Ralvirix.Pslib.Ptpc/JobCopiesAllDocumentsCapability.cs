/*
 * Reads the MaxValue of the JobCopiesAllDocuments parameter definition from a print capabilities
 * stream. The base constructor loads the stream into _xmlDocument_pc and sets up nm. This
 * constructor then queries the document once and stores the parsed number, so the
 * JobCopiesAllDocuments property only hands back what was read at construction.
 */
using System.Text;
using System.Xml;
using System.IO;
using Ralvirix.Pslib.Ptpc.RalvirixFeature;

namespace Ralvirix.Pslib.Ptpc
{
    class JobCopiesAllDocumentsCapability : RalvirixFeaturePrintCapabilities
    {
        private static string KEYWORD = "JobCopiesAllDocuments";
        private static string MAX_VALUE = "MaxValue";

        

        JobCopiesAllDocuments _jobCopiesAllDocuments = new JobCopiesAllDocuments();
        internal JobCopiesAllDocumentsCapability(Stream pc_stream)
            : base(pc_stream)
        {
            FEATURE_PATH = CreateFeaturePath(nm.psk_prefix, KEYWORD);

            //ParameterDef Property MaxValue
            StringBuilder sbMaxValueXPATH = new StringBuilder();
            sbMaxValueXPATH.Append(PARAMETER_DEF_TAG);
            sbMaxValueXPATH.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, KEYWORD);
            sbMaxValueXPATH.Append("/");
            sbMaxValueXPATH.Append(PROPERTY_TAG);
            sbMaxValueXPATH.AppendFormat(NAME_ATTR_FORMAT, nm.psf_prefix, MAX_VALUE);
            sbMaxValueXPATH.Append("/");
            sbMaxValueXPATH.Append(VALUE_TAG);
            // If the prefixes were psf and psk, the assembled path would read
            // psf:ParameterDef[@name='psk:JobCopiesAllDocuments']/psf:Property[@name='psf:MaxValue']/psf:Value[@xsi:type='xsd:integer'];
            // the xsi prefix must resolve in the namespace manager for the query to run.
            sbMaxValueXPATH.Append("[@xsi:type='xsd:integer']");

            // The path is relative and is evaluated from the root element, so the ParameterDef
            // must be a direct child of it.
            XmlNode maxValueNode = _xmlDocument_pc.DocumentElement.SelectSingleNode(sbMaxValueXPATH.ToString(), nm.namespace_manager);
            if (maxValueNode != null)
            {
                string tmp = maxValueNode.InnerText;
                if (!string.IsNullOrEmpty(tmp))
                {
                    // Text that is not a valid integer makes int.Parse throw out of the
                    // constructor; a missing node or empty text leaves MaxValue null.
                    _jobCopiesAllDocuments.MaxValue = int.Parse(tmp);
                }
            }
        }
        public JobCopiesAllDocuments JobCopiesAllDocuments
        {
            get { return _jobCopiesAllDocuments; }
            private set { _jobCopiesAllDocuments = value; }
        }
    }
}

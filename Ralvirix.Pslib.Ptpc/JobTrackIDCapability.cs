/*
 * Detects whether a print capabilities document declares the JobTrackID parameter and keeps the
 * answer in a flag fixed at construction.
 */
using System.IO;
using System.Text;
using System.Xml;
using Ralvirix.Pslib.Ptpc.RalvirixFeature;

namespace Ralvirix.Pslib.Ptpc
{
    class JobTrackIDCapability : RalvirixFeaturePrintCapabilities
    {
        static string KEYWORD = "JobTrackID";

        internal JobTrackIDCapability(Stream pc_stream) : base(pc_stream)
        {
            FEATURE_PATH = CreateFeaturePath(nm.psk_prefix, KEYWORD);

            StringBuilder builder = new StringBuilder();
            builder.Append(PARAMETER_DEF_TAG);
            builder.AppendFormat(NAME_ATTR_FORMAT, nm.ralvirix_prefix, KEYWORD);
            // The relative XPath matches only a parameter definition named with the Ralvirix
            // prefix that is a direct child of the root element; FEATURE_PATH plays no part in
            // this query.
            XmlNode node = _xmlDocument_pc.DocumentElement.SelectSingleNode(builder.ToString(), nm.namespace_manager);

            IsSupported = (null == node) ? false : true;
        }

        internal bool IsSupported { get; private set; }
    }
}

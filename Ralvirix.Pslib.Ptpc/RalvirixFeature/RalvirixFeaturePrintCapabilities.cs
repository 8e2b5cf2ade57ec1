/*
 * Base for the capability readers. The constructor loads a print capabilities stream into an
 * XmlDocument and builds the namespace manager nm that the XPath queries use. Subclasses set
 * FEATURE_PATH with CreateFeaturePath, query _xmlDocument_pc, and turn prefixed option names into
 * enum values through GetValueFromOptionNode and ToEnum. The tag properties read nm, so they only
 * work after this constructor has run.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    abstract class RalvirixFeaturePrintCapabilities
    {
        protected string PRINT_CAPABILITIES_TAG { get { return nm.psf_prefix + ":PrintCapabilities"; } }
        protected string PARAMETER_DEF_TAG { get { return nm.psf_prefix + ":ParameterDef"; } }
        protected string PROPERTY_TAG { get { return nm.psf_prefix + ":Property"; } }
        protected string FEATURE_TAG { get { return nm.psf_prefix + ":Feature"; } }
        protected string OPTION_TAG { get { return nm.psf_prefix + ":Option"; } }
        protected string SCORED_PROPERTY_TAG { get { return nm.psf_prefix + ":ScoredProperty"; } }
        protected string VALUE_TAG { get { return nm.psf_prefix + ":Value"; } }

        protected NamespaceManager nm;
        protected static string NAME_ATTR = "@name";
        protected static string NAME_ATTR_FORMAT = "[@name='{0}:{1}']";
        protected static string NAME_ATTR_FORMAT2 = "[@name='{0}']";
        protected XmlDocument _xmlDocument_pc;

        /// <summary>
        /// Absolute path to the subclass's Feature element; it stays null until the subclass
        /// constructor assigns it.
        /// </summary>
        protected string FEATURE_PATH;

        public RalvirixFeaturePrintCapabilities(Stream pc_stream)
        {
            this._xmlDocument_pc = new XmlDocument();
            this._xmlDocument_pc.PreserveWhitespace = true;
            // The stream is rewound before loading, so it must be seekable, and a stream that was
            // already read can be loaded again here.
            pc_stream.Seek(0, SeekOrigin.Begin);
            this._xmlDocument_pc.Load(pc_stream);
            this.nm = new NamespaceManager(this._xmlDocument_pc);
        }
        protected Object GetValueFromOptionNode(Type type, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            //url:value
            int colonPosition = value.IndexOf(":");

            // With no colon, IndexOf returns -1 and Substring(0) keeps the whole string; with
            // psk:FourHolePunch, only FourHolePunch remains.
            string stringValue = value.Substring(colonPosition + 1);
            Object eValue = ToEnum(type, stringValue);

            return eValue;
        }
        protected Object ToEnum(Type type, string stringValue)
        {
            // type must be an enum type or Enum.IsDefined throws. Names are matched exactly, so a
            // differently cased name returns null instead of reaching Enum.Parse.
            if (Enum.IsDefined(type, stringValue))
            {
                return Enum.Parse(type, stringValue);
            }
            return null;
        }
        protected string CreateFeaturePath(string ns_name, string name)
        {
            StringBuilder sbFeaturePath = new StringBuilder();
            sbFeaturePath.Append("/");
            sbFeaturePath.Append(PRINT_CAPABILITIES_TAG);
            sbFeaturePath.Append("/");
            sbFeaturePath.Append(FEATURE_TAG);
            sbFeaturePath.AppendFormat(NAME_ATTR_FORMAT, ns_name, name);

            return sbFeaturePath.ToString();
        }
    }
}

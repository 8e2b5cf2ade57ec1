/*
 * Base for the ticket feature editors. The constructor loads a print ticket stream into _xmlDocPT
 * and builds nm. A subclass then sets FEATURE_PATH, calls CreateFeatureNode to cut the document
 * down to its one feature, and reads that feature's option. GetXmlStream has the subclass write
 * its state back through UpdateXmlDocument and serialises the result, while GetEnumValue and
 * ToEnum map prefixed option names to enum values.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Reflection;
namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    abstract class RalvirixFeaturePrintTicket
    {
        protected string PARAMETER_INIT_TAG { get { return nm.psf_prefix + ":ParameterInit"; } }
        protected string PRINTTICKET_TAG { get { return nm.psf_prefix + ":PrintTicket"; } }
        protected string FEATURE_TAG { get { return nm.psf_prefix + ":Feature"; } }
        protected string OPTION_TAG { get { return nm.psf_prefix + ":Option"; } }
        protected string SCORED_PROPERTY_TAG { get { return nm.psf_prefix + ":ScoredProperty"; } }
        protected string VALUE_TAG { get { return nm.psf_prefix + ":Value"; } }

        /// <summary>
        /// Resolves FEATURE_PATH against the ticket, so FEATURE_PATH must be set before this or
        /// CreateFeatureNode is called; returns null when the feature is absent.
        /// </summary>
        protected virtual XmlNode GetFeatureNode(XmlDocument printTicket)
        {
            return printTicket.DocumentElement.SelectSingleNode(FEATURE_PATH, nm.namespace_manager);
        }
        internal virtual void RemoveFeatureNode(XmlDocument xmldoc_pt)
        {
            XmlNode featureNode = GetFeatureNode(xmldoc_pt);
            if (featureNode != null)
            {
                // RemoveChild on the root needs the feature to be a direct child of it, which the
                // absolute /PrintTicket/Feature form of FEATURE_PATH ensures.
                xmldoc_pt.DocumentElement.RemoveChild(featureNode);
            }
        }

        /// <summary>
        /// A ticket root with the framework, schema, keyword and vendor namespaces declared and no
        /// children, in a form the stream constructor could load.
        /// </summary>
        internal static string EMPTY_PRINTTICKET_STRING = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><psf:PrintTicket xmlns:psf=\"http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:psk=\"http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords\" xmlns:ns0000=\"http://schemas.ralvirix.com/2007/printing/keywords\" version=\"1\"></psf:PrintTicket>";

        protected static string NAME_ATTR = "name";
        protected static string TYPE_ATTR = "type";
        protected static string NAME_ATTR_FORMAT = "[@name='{0}:{1}']";
        protected static string NAME_ATTR_FORMAT2 = "[@name='{0}']";
        /// <summary>
        /// Joins a prefix and a name with a colon, as written into name attributes.
        /// </summary>
        protected static string NAME_VALUE_FORMAT = "{0}:{1}";
        protected static string XSD_INTEGER_VALUE = "xsd:integer";
        protected static string XSD_STRING_VALUE = "xsd:string";

        protected NamespaceManager nm;

        protected string FEATURE_PATH;
        /// <summary>
        /// Loaded once in the constructor, trimmed by CreateFeatureNode and edited by
        /// UpdateXmlDocument before every save.
        /// </summary>
        protected XmlDocument _xmlDocPT;

        public RalvirixFeaturePrintTicket(Stream pt_stream)
        {
            this._xmlDocPT = new XmlDocument();
            this._xmlDocPT.PreserveWhitespace = true;
            // Rewinding before the load means the stream must be seekable, and the same stream can
            // be handed to several ticket objects in turn.
            pt_stream.Seek(0, SeekOrigin.Begin);
            this._xmlDocPT.Load(pt_stream);
            this.nm = new NamespaceManager(this._xmlDocPT);

        }
        protected void CreateFeatureNode()
        {
            // The feature is captured before the loop because the loop detaches every child of the
            // root, this node included; a detached node can still be appended again afterwards.
            XmlNode featureNode = GetFeatureNode(this._xmlDocPT);

            // Counting down from the last index keeps the remaining indices valid as children are
            // removed; because whitespace is preserved, whitespace text nodes are removed too.
            for (int i = this._xmlDocPT.DocumentElement.ChildNodes.Count; i > 0; i-- )
            {
                this._xmlDocPT.DocumentElement.RemoveChild(this._xmlDocPT.DocumentElement.ChildNodes[i - 1]);
            }
            // If the ticket lacked the feature, the root is left empty and UpdateXmlDocument later
            // decides whether to add one.
            if (featureNode != null)
            {
                this._xmlDocPT.DocumentElement.AppendChild(featureNode);
            }
        }
        protected abstract void UpdateXmlDocument();

        internal MemoryStream GetXmlStream()
        {
            // The subclass writes its current state into _xmlDocPT first, so the saved XML
            // reflects property changes made after construction; every call repeats this step.
            UpdateXmlDocument();
            MemoryStream retStream = new MemoryStream();
            if (_xmlDocPT != null)
            {
                this._xmlDocPT.Save(retStream);
            }
            // Rewound so the caller can read from the start; the caller owns the returned stream.
            retStream.Seek(0, SeekOrigin.Begin);
            return retStream;
        }
        protected string CreateFeaturePath(string ns_name, string name)
        {
            StringBuilder sbFeaturePath = new StringBuilder();
            sbFeaturePath.Append("/");
            sbFeaturePath.Append(PRINTTICKET_TAG);
            sbFeaturePath.Append("/");
            sbFeaturePath.Append(FEATURE_TAG);
            sbFeaturePath.AppendFormat(NAME_ATTR_FORMAT, ns_name, name);

            return sbFeaturePath.ToString();
        }

        protected object GetEnumValue(Type type, string stringValue)
        {
            // A missing name attribute comes back from GetAttribute as an empty string, so it also
            // yields null here.
            if (string.IsNullOrEmpty(stringValue))
            {
                return null;
            }

            //url:value
            int colonPosition = stringValue.IndexOf(":");

            // Only the first colon counts: a:b:c leaves b:c, which no enum member name can match,
            // so the result is null.
            stringValue = stringValue.Substring(colonPosition + 1);
            object eValue = ToEnum(type, stringValue);

            return eValue;
        }
        protected Object ToEnum(Type type, string stringValue)
        {
            // type must be an enum type or Enum.IsDefined throws; a name it defines is parsed and
            // returned boxed, and anything else gives null.
            if (Enum.IsDefined(type, stringValue))
            {
                return Enum.Parse(type, stringValue);
            }
            return null;
        }
    }
}

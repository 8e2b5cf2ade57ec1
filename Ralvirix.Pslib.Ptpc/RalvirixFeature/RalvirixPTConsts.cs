/*
 * Reads the prefixes that a ticket's root element declares for five known namespaces and registers
 * them in an XmlNamespaceManager built on the document's own name table. XPath queries against
 * that ticket can then use the prefix fields together with namespace_manager. The static check
 * reports whether the root element has a prefix for the RALVIRIX_NAMESPACE namespace. PTPCDef
 * holds the namespace URIs that both parts look up.
 */
using System.Xml;

namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    internal class NamespaceManager
    {
        public string psf_prefix;
        public string psk_prefix;
        public string ralvirix_prefix;
        public string xsi_prefix;
        public string xsd_prefix;
        public readonly string psf_ns = PTPCDef.PSF_NAMESPACE;
        public readonly string xsi_ns = PTPCDef.XSI_NAMESPACE;

        /// <summary>
        /// Get NamespaceManager object.
        /// </summary>
        public NamespaceManager(System.Xml.XmlDocument xmlPtPc)
        {

            // GetPrefixOfNamespace looks up declarations in scope at the root element, so
            // namespaces declared only on descendants are not found and give an empty string. The
            // document must have a root element, or DocumentElement is null and these calls throw.
            ralvirix_prefix = xmlPtPc.DocumentElement.GetPrefixOfNamespace(PTPCDef.RALVIRIX_NAMESPACE);
            psf_prefix = xmlPtPc.DocumentElement.GetPrefixOfNamespace(PTPCDef.PSF_NAMESPACE);
            psk_prefix = xmlPtPc.DocumentElement.GetPrefixOfNamespace(PTPCDef.PSK_NAMESPACE);
            xsi_prefix = xmlPtPc.DocumentElement.GetPrefixOfNamespace(PTPCDef.XSI_NAMESPACE);
            xsd_prefix = xmlPtPc.DocumentElement.GetPrefixOfNamespace(PTPCDef.XSD_NAMESPACE);

            // Sharing the document's NameTable lets the manager compare names by the same atomized
            // strings the document uses.
            namespace_manager = new XmlNamespaceManager(xmlPtPc.NameTable);

            namespace_manager.AddNamespace(psf_prefix, PTPCDef.PSF_NAMESPACE);
            namespace_manager.AddNamespace(psk_prefix, PTPCDef.PSK_NAMESPACE);
            namespace_manager.AddNamespace(xsi_prefix, PTPCDef.XSI_NAMESPACE);
            namespace_manager.AddNamespace(xsd_prefix, PTPCDef.XSD_NAMESPACE);
            namespace_manager.AddNamespace(ralvirix_prefix, PTPCDef.RALVIRIX_NAMESPACE);
        }

        public XmlNamespaceManager namespace_manager { get; set; }

        /// <summary>
        /// Check Whether the specified Print Ticket contains RALVIRIX feature.
        /// </summary>
        /// <param name="xmlPtPc">Print Ticket.</param>
        /// <returns>
        /// true  : RALVIRIX feature is set.
        /// false : RALVIRIX feature is not set.
        /// </returns>
        public static bool IsSupportRalvirixFeaturePTPC(XmlDocument xmlPtPc)
        {
            // Returns true only for a non-empty prefix. If the namespace is undeclared at the
            // root, or is declared there as the default namespace, the prefix is an empty string
            // and the result is false.
            string ralvirix_prefix = xmlPtPc.DocumentElement.GetPrefixOfNamespace(PTPCDef.RALVIRIX_NAMESPACE);
            if (string.IsNullOrEmpty(ralvirix_prefix))
            {
                return false;
            }

            return true;
        }
    }
    internal static class PTPCDef
    {

        /// <summary>
        /// Windows Vista以降に適用されるXMLスキーマ用の名前空間定義
        /// </summary>
        public const string PSK_NAMESPACE = "http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords";
        public const string PSF_NAMESPACE = "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework";
        public const string XSI_NAMESPACE = "http://www.w3.org/2001/XMLSchema-instance";
        public const string XSD_NAMESPACE = "http://www.w3.org/2001/XMLSchema";

        /// <summary>
        /// 独自プリントチケットXSDの名前空間定義
        /// </summary>
        public const string RALVIRIX_NAMESPACE = "http://schemas.ralvirix.com/2007/printing/keywords";

    }
}

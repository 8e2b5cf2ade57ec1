/*
 * Filters a PrintTicket from one stream into another through three static routines. Each routine
 * rewinds and loads the input into an XmlDocument with whitespace preserved. It then selects the
 * root-level Feature elements through the path /psf:PrintTicket/psf:Feature, removes the unwanted
 * ones, saves the document into the output stream and rewinds that stream so the caller reads it
 * from the start. The routines differ only in which features survive: every feature whose local
 * name starts with "Page"; only the four page paper features; or everything except the
 * PagePrintPaperSize feature, which must be present.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Linq;

namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    /// <summary>
    /// Keyword : WholePagePrintTicket value.
    /// </summary>
    public class WholePagePrintTicket
    {
        #region Fields

        /// <summary>
        /// Builds prefix:name steps such as psf:PrintTicket for the XPath.
        /// </summary>
        private static readonly string NAME_VALUE_FORMAT = "{0}:{1}";
        private static readonly string NAME_ATTR = "name";
        /// <summary>
        /// Compared against the feature name once its namespace prefix is stripped. PageMediaSize
        /// and PageOrientation therefore survive EraseExceptPagetPT, while JobCopiesAllDocuments is
        /// removed.
        /// </summary>
        private static readonly string PAGE_FEATURE_PREFIX = "Page";

        /// <summary> Name attribute format </summary>
        private static readonly string NAME_ATTR_FORMAT = "[@name='{0}:{1}']";

        /// <summary> PageResolution </summary>
        private static readonly string PAGE_FEATURE_PAGERESOLUTION = "PageResolution";

        /// <summary> PagePrintPaperSize </summary>
        private static readonly string PAGE_FEATURE_PAGEPRINTPAPERSIZE = "PagePrintPaperSize";

        /// <summary> PageMediaSize </summary>
        private static readonly string PAGE_FEATURE_PAGEMEDIASIZE = "PageMediaSize";

        /// <summary> PageOrientation </summary>
        private static readonly string PAGE_FEATURE_PAGEORIENTATION = "PageOrientation";
        #endregion Fields

        #region WholePagePrintTicket

        /// <summary>
        /// Erases every feature of the PrintTicket except the page-level ones (names starting with "Page").
        /// </summary>
        /// <param name="input_pt_stream"></param>
        /// <param name="out_pt_stream"></param>
        public static void EraseExceptPagetPT(Stream input_pt_stream, Stream out_pt_stream)
        {
            // Only the output stream is checked here. This happens before the input is read, so a
            // missing target fails early.
            if (out_pt_stream == null)
            {
                throw new Exception("error");
            }
                     
            XmlDocument xmlDocPT = new XmlDocument();
            xmlDocPT.PreserveWhitespace = true;
            // Rewinding lets a stream that has already been read, for example the output of an
            // earlier filter, load from its first byte.
            input_pt_stream.Seek(0,SeekOrigin.Begin);
            xmlDocPT.Load(input_pt_stream);
            // The psf_prefix and ralvirix_prefix used in the paths are read from this manager,
            // which is built over the loaded ticket.
            NamespaceManager nm = new NamespaceManager( xmlDocPT );
            StringBuilder path = new StringBuilder();
            path.Append( "/" );
            path.AppendFormat( NAME_VALUE_FORMAT, nm.psf_prefix, "PrintTicket" );
            path.Append( "/" );
            path.AppendFormat( NAME_VALUE_FORMAT, nm.psf_prefix, "Feature" );
        
            XmlNodeList featureNodeList = xmlDocPT.SelectNodes(path.ToString(), nm.namespace_manager);
            // Copying the matches into a list first means that removing nodes inside the loop does
            // not disturb the iteration over the selection.
            foreach (XmlNode node in featureNodeList.Cast<XmlNode>().ToList())
            {
                string featureName = null;
                XmlAttribute nameAttr = node.Attributes[NAME_ATTR];
                if (nameAttr != null)
                {
                    featureName = nameAttr.Value;                    
                }
                // A Feature with no name attribute, or an empty one, is kept.
                if (!string.IsNullOrEmpty(featureName))
                {
                    // Strips the prefix. For "psk:PageMediaSize", IndexOf gives 3 and Substring(4)
                    // gives "PageMediaSize". A name with no colon gives IndexOf -1 and
                    // Substring(0), which is the whole name.
                    int prefixIndex = featureName.IndexOf(":");
                    featureName = featureName.Substring(prefixIndex + 1);
                    if (!featureName.StartsWith(PAGE_FEATURE_PREFIX))
                    {
                        // The selected nodes are direct children of the PrintTicket root element,
                        // so removing them from DocumentElement finds them.
                        xmlDocPT.DocumentElement.RemoveChild(node);
                    }
                }
            }
                       
            if (xmlDocPT != null)
            {
                xmlDocPT.Save(out_pt_stream);
            }

            // Rewinds so the caller can read the filtered ticket straight away.
            out_pt_stream.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// Erases every feature of the PrintTicket except page media size, page orientation, page resolution and page print paper size.
        /// </summary>
        /// <param name="input_pt_stream"></param>
        /// <param name="out_pt_stream"></param>
        public static void EraseExceptPagePaperInfo(Stream input_pt_stream, Stream out_pt_stream)
        {
            if (out_pt_stream == null)
            {
                throw new Exception("error");
            }

            XmlDocument xmlDocPT = new XmlDocument();
            xmlDocPT.PreserveWhitespace = true;
            input_pt_stream.Seek(0, SeekOrigin.Begin);
            xmlDocPT.Load(input_pt_stream);
            NamespaceManager nm = new NamespaceManager(xmlDocPT);
            StringBuilder path = new StringBuilder();
            path.Append("/");
            path.AppendFormat(NAME_VALUE_FORMAT, nm.psf_prefix, "PrintTicket");
            path.Append("/");
            path.AppendFormat(NAME_VALUE_FORMAT, nm.psf_prefix, "Feature");

            XmlNodeList featureNodeList = xmlDocPT.SelectNodes(path.ToString(), nm.namespace_manager);
            foreach (XmlNode node in featureNodeList.Cast<XmlNode>().ToList())
            {
                string featureName = null;
                XmlAttribute nameAttr = node.Attributes[NAME_ATTR];
                if (nameAttr != null)
                {
                    featureName = nameAttr.Value;
                }
                if (!string.IsNullOrEmpty(featureName))
                {
                    int prefixIndex = featureName.IndexOf(":");
                    featureName = featureName.Substring(prefixIndex + 1);
                    // Exact matches only. A feature such as PageOutputColor is removed here,
                    // though EraseExceptPagetPT would keep it.
                    if (featureName != PAGE_FEATURE_PAGEMEDIASIZE &&
                        featureName != PAGE_FEATURE_PAGEORIENTATION && 
                        featureName != PAGE_FEATURE_PAGERESOLUTION &&
                        featureName != PAGE_FEATURE_PAGEPRINTPAPERSIZE)
                    {
                       xmlDocPT.DocumentElement.RemoveChild(node);
                    }
                }
            }

            if (xmlDocPT != null)
            {
                xmlDocPT.Save(out_pt_stream);
            }

            out_pt_stream.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// Erases PagePrintPaperSize element from the specified PrintTicket.
        /// </summary>
        /// <param name="input_pt_stream"></param>
        /// <param name="out_pt_stream"></param>
        public static void ErasePagePrintPaperSize(Stream input_pt_stream, Stream out_pt_stream)
        {
            if (out_pt_stream == null)
            {
                throw new Exception("error");
            }

            XmlDocument xmlDocPT = new XmlDocument();
            xmlDocPT.PreserveWhitespace = true;
            input_pt_stream.Seek( 0, SeekOrigin.Begin );
            xmlDocPT.Load( input_pt_stream );
            NamespaceManager nm = new NamespaceManager( xmlDocPT );
            StringBuilder path = new StringBuilder();
            path.Append( "/" );
            path.AppendFormat( NAME_VALUE_FORMAT, nm.psf_prefix, "PrintTicket" );
            path.Append( "/" );
            path.AppendFormat( NAME_VALUE_FORMAT, nm.psf_prefix, "Feature" );
            // Unlike the other two routines, this path filters by a name carrying the
            // ralvirix_prefix, so a PagePrintPaperSize feature under another prefix is not
            // matched.
            path.AppendFormat( NAME_ATTR_FORMAT, nm.ralvirix_prefix, PAGE_FEATURE_PAGEPRINTPAPERSIZE );

            XmlNode featureNode = xmlDocPT.SelectSingleNode( path.ToString(), nm.namespace_manager );

            // A missing feature throws before anything is saved, so the output stream is left
            // unwritten.
            if (featureNode != null)
            {
                xmlDocPT.DocumentElement.RemoveChild( featureNode );
            }
            else
            {
                // error
                throw new Exception( "PagePrintPaperSize is not defined." );
            }

            if (xmlDocPT != null)
            {
                xmlDocPT.Save( out_pt_stream );
            }

            out_pt_stream.Seek( 0, SeekOrigin.Begin );
        }

        #endregion WholePagePrintTicket
    }
}

/*
 * Reads a print capabilities stream and collects each PagePrintPaperSize option it can map to the
 * PagePrintPaperSizeName enum, together with that option's media width and height. The constructor
 * lets the base class load the stream and sets FEATURE_PATH. It then asks GetOptionNodes for the
 * option name nodes. For each recognised name it runs two more XPath queries against the same
 * document, one for the height value and one for the width value. Results build up in a private
 * list that callers read through PagePrintPaperSizeCaps.
 */
using System.Xml.XPath;
using System.Xml;
using System;
using Ralvirix.Pslib.Util;
using System.IO;
using System.Text;
using System.Printing;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    internal class PagePrintPaperSizeCapability : RalvirixFeaturePrintCapabilities
    {
        /// <summary>
        /// Feature keyword joined with the Ralvirix prefix to form FEATURE_PATH; the ticket class
        /// uses the same keyword, so both address one feature.
        /// </summary>
        static private string KEYWORD = "PagePrintPaperSize";

        /// <summary>
        /// Filled only by the constructor, one entry per recognised option in document order; it
        /// stays empty when no option nodes are found.
        /// </summary>
        private List<PagePrintPaperSizeSettings> _pagePrintPaperSizeCaps =
            new List<PagePrintPaperSizeSettings>();

        public PagePrintPaperSizeCapability(Stream pc_stream)
            : base(pc_stream)
        {
            // FEATURE_PATH must be set before GetOptionNodes and the scored property queries,
            // since every XPath built below starts from it.
            FEATURE_PATH = CreateFeaturePath(nm.ralvirix_prefix, KEYWORD);

            XmlNodeList optionNodes = GetOptionNodes(_xmlDocument_pc);
            // A null list means GetOptionNodes caught an XPathException; the capability list then
            // stays empty.
            if (optionNodes == null)
            {
                return;
            }

            foreach (XmlNode optionNode in optionNodes)
            {
                Type enumType = typeof(PagePrintPaperSizeName);
                string nodeValue = optionNode.Value;
                // A name that doesn't map to an enum member comes back null; it is logged and
                // skipped, and the loop carries on with the next option.
                PagePrintPaperSizeName? papePrintPaperSizeName = (PagePrintPaperSizeName?)GetValueFromOptionNode(enumType, nodeValue);
                if (papePrintPaperSizeName == null)
                {
                    Logger.Error(String.Format
                        ("PagePrintPaperSizeName{0} is not supported.", nodeValue));
                }
                else
                {
                    // Builds the path FEATURE_PATH, then the Option filtered by nodeValue, then
                    // its MediaSizeHeight scored property, then that property's Value element.
                    StringBuilder sb = new StringBuilder();
                    sb.Append(FEATURE_PATH);
                    sb.Append("/");
                    sb.Append(OPTION_TAG);
                    sb.AppendFormat(NAME_ATTR_FORMAT2, nodeValue);
                    sb.Append("/");
                    sb.Append(SCORED_PROPERTY_TAG);
                    sb.AppendFormat(NAME_ATTR_FORMAT, nm.ralvirix_prefix, "MediaSizeHeight");
                    sb.Append("/");
                    sb.Append(VALUE_TAG);
                    XmlNode mediaHeight = _xmlDocument_pc.SelectSingleNode(sb.ToString(), nm.namespace_manager);

                    // A missing height leaves 0 here, while the ticket class keeps null instead.
                    // Double.Parse uses the current culture, and a malformed value throws out of
                    // the constructor.
                    double height = 0;
                    if (mediaHeight != null)
                    {
                        string heightStr = mediaHeight.InnerText;
                        height = Double.Parse(heightStr);
                    }

                    // Same path as above but for MediaSizeWidth; height and width are looked up
                    // independently, so one can be 0 while the other is set.
                    sb = new StringBuilder();
                    sb.Append(FEATURE_PATH);
                    sb.Append("/");
                    sb.Append(OPTION_TAG);
                    sb.AppendFormat(NAME_ATTR_FORMAT2, nodeValue);
                    sb.Append("/");
                    sb.Append(SCORED_PROPERTY_TAG);
                    sb.AppendFormat(NAME_ATTR_FORMAT, nm.ralvirix_prefix, "MediaSizeWidth");
                    sb.Append("/");
                    sb.Append(VALUE_TAG);
                    XmlNode mediaWidth = _xmlDocument_pc.SelectSingleNode(sb.ToString(), nm.namespace_manager);

                    double width = 0;
                    if (mediaWidth != null)
                    {
                        string widthStr = mediaWidth.InnerText;
                        width = Double.Parse(widthStr);
                    }

                    PagePrintPaperSizeSettings pagePrintPaperSizeSettings
                        = new PagePrintPaperSizeSettings(papePrintPaperSizeName, width, height);

                    _pagePrintPaperSizeCaps.Add(pagePrintPaperSizeSettings);
                }
            }
        }

        /// <summary>
        /// Selects nodes along FEATURE_PATH/OPTION_TAG/NAME_ATTR from the document element. An
        /// XPathException from the query is logged at debug level and turns into a null return
        /// rather than an exception.
        /// </summary>
        public XmlNodeList GetOptionNodes(XmlDocument xmldoc_pc)
        {
            XmlNodeList optionNodes = null;

            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(FEATURE_PATH);
                sb.Append("/");
                sb.Append(OPTION_TAG);
                sb.Append("/");
                sb.Append(RalvirixFeaturePrintCapabilities.NAME_ATTR);

                optionNodes = xmldoc_pc.DocumentElement.SelectNodes(sb.ToString(), nm.namespace_manager);

            }
            catch (XPathException e)
            {
                Logger.Debug(e.Message);
            }
            return optionNodes;
        }

        /// <summary>
        /// Each get wraps the same private list in a new ReadOnlyCollection, so callers see its
        /// contents but can't add or remove entries.
        /// </summary>
        public ReadOnlyCollection<PagePrintPaperSizeSettings> PagePrintPaperSizeCaps
        {
            get
            {
                return new ReadOnlyCollection<PagePrintPaperSizeSettings>(_pagePrintPaperSizeCaps);
            }
        }
    }
}

/*
 * Maps the PagePrintPaperSize feature of a print ticket to a PagePrintPaperSizeSettings object and
 * writes changes back. The constructor lets the base class load the ticket stream, sets
 * FEATURE_PATH with the Ralvirix prefix and calls CreateFeatureNode. SetPagePrintPaperSize then
 * reads the selected option's name and its MediaSizeHeight and MediaSizeWidth values into Option.
 * Callers may replace Option; UpdateXmlDocument checks it with CheckParameters, then either edits
 * the existing option element or builds a new Feature/Option subtree. Width and height scored
 * properties are kept on an existing option only when the name is not SameAsPageMediaSize.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using Ralvirix.Pslib.Util;
using System.Text;

namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    internal class PagePrintPaperSizeTicket : RalvirixFeaturePrintTicket
    {
        /// <summary>
        /// Same keyword as the capability class, so both address one feature.
        /// </summary>
        static private string KEYWORD = "PagePrintPaperSize";
        static private string PAGE_MEDIA_WIDTH = "MediaSizeWidth";
        static private string PAGE_MEDIA_HEIGHT = "MediaSizeHeight";

        /// <summary>
        /// Null until the ticket holds an option element or a caller assigns one; UpdateXmlDocument
        /// writes nothing while it, or its name, is null.
        /// </summary>
        public PagePrintPaperSizeSettings Option
        { set; get; }

        public PagePrintPaperSizeTicket(Stream pt_stream)
            : base(pt_stream)
        {
            // Set before the other calls, because every path they build starts from FEATURE_PATH.
            FEATURE_PATH = CreateFeaturePath(nm.ralvirix_prefix, KEYWORD);

            CreateFeatureNode();

            SetPagePrintPaperSize();
        }

        private void SetPagePrintPaperSize()
        {
            // These start null, so an option without a usable name or without size values yields
            // Option fields that are null rather than 0.
            string pagePrintPaperSizeName = null;
            PagePrintPaperSizeName? pagePrintPaperSize = null;
            double? width = null;
            double? height = null;

            XmlNode option = _xmlDocPT.DocumentElement.SelectSingleNode
                (FEATURE_PATH + "/" + OPTION_TAG, nm.namespace_manager);
            // With no option element, Option is left untouched, so it stays null on a fresh
            // ticket.
            if (option != null)
            {
                pagePrintPaperSizeName = ((XmlElement)option).GetAttribute(NAME_ATTR);
                if (String.IsNullOrEmpty(pagePrintPaperSizeName) == false)
                {
                    // A name that doesn't match the enum gives null here, but the size queries
                    // below still run with the raw attribute text.
                    pagePrintPaperSize = (PagePrintPaperSizeName?)GetEnumValue(typeof(PagePrintPaperSizeName), pagePrintPaperSizeName);

                    // Path: FEATURE_PATH, then the Option filtered by the name attribute read
                    // above, then the MediaSizeHeight scored property, then its Value element.
                    StringBuilder sb = new StringBuilder();
                    sb.Append(FEATURE_PATH);
                    sb.Append("/");
                    sb.Append(OPTION_TAG);
                    sb.AppendFormat(NAME_ATTR_FORMAT2, pagePrintPaperSizeName);
                    sb.Append("/");
                    sb.Append(SCORED_PROPERTY_TAG);
                    sb.AppendFormat(NAME_ATTR_FORMAT, nm.ralvirix_prefix, PAGE_MEDIA_HEIGHT);
                    sb.Append("/");
                    sb.Append(VALUE_TAG);
                    XmlNode mediaHeight = _xmlDocPT.DocumentElement.SelectSingleNode(sb.ToString(), nm.namespace_manager);
                    if (mediaHeight != null)
                    {
                        string heightStr = mediaHeight.InnerText;
                        // Double.Parse follows the current culture; a malformed value is not
                        // caught here and propagates out of the constructor.
                        height = Double.Parse(heightStr);
                    }

                    sb = new StringBuilder();
                    sb.Append(FEATURE_PATH);
                    sb.Append("/");
                    sb.Append(OPTION_TAG);
                    sb.AppendFormat(NAME_ATTR_FORMAT2, pagePrintPaperSizeName);
                    sb.Append("/");
                    sb.Append(SCORED_PROPERTY_TAG);
                    sb.AppendFormat(NAME_ATTR_FORMAT, nm.ralvirix_prefix, PAGE_MEDIA_WIDTH);
                    sb.Append("/");
                    sb.Append(VALUE_TAG);
                    XmlNode mediaWidth = _xmlDocPT.DocumentElement.SelectSingleNode(sb.ToString(), nm.namespace_manager);
                    if (mediaWidth != null)
                    {
                        string widthStr = mediaWidth.InnerText;
                        width = Double.Parse(widthStr);
                    }
                }

                // Option is replaced whenever an option element exists. If the option's name was
                // empty, all three fields of the new Option are null.
                Option = new PagePrintPaperSizeSettings(pagePrintPaperSize, width, height);
            }
        }

        /// <summary>
        /// Applies Option to the ticket document. If an option element exists, it is renamed and
        /// its two size properties are updated, created or removed; otherwise a new feature with
        /// one option is appended. For example, with the name SameAsPageMediaSize and existing
        /// height and width properties, both properties are removed and only the name attribute
        /// changes.
        /// </summary>
        protected override void UpdateXmlDocument()
        {
            // Stops before touching the document when Option is incomplete, so the ticket is left
            // unchanged.
            if (CheckParameters() == false)
            {
                return;
            }
            if (_xmlDocPT == null)
            {
                return;
            }
            if (_xmlDocPT.DocumentElement.SelectSingleNode(
                FEATURE_PATH + "/" + OPTION_TAG, nm.namespace_manager) != null)
            {
                XmlNode option = _xmlDocPT.DocumentElement.SelectSingleNode(
                    FEATURE_PATH + "/" + OPTION_TAG, nm.namespace_manager);
                if (option != null)
                {
                    if ((option as XmlElement) != null)
                    {
                        // The name attribute is rewritten first, so the paths below, which filter
                        // on attrValue, still match this same option after a name change.
                        String attrValue = String.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, Option.PagePrintPaperSizeName);
                        ((XmlElement)option).SetAttribute(NAME_ATTR, attrValue);

                        // Unlike the reader, this path stops at the scored property itself,
                        // because that element may need to be removed from the option.
                        StringBuilder sb = new StringBuilder();
                        sb.Append(FEATURE_PATH);
                        sb.Append("/");
                        sb.Append(OPTION_TAG);
                        sb.AppendFormat(NAME_ATTR_FORMAT2, attrValue);
                        sb.Append("/");
                        sb.Append(SCORED_PROPERTY_TAG);
                        sb.AppendFormat(NAME_ATTR_FORMAT, nm.ralvirix_prefix, PAGE_MEDIA_HEIGHT);
                        XmlNode mediaHeight = _xmlDocPT.DocumentElement.SelectSingleNode(
                            sb.ToString(), nm.namespace_manager);
                        // Any name but SameAsPageMediaSize carries explicit dimensions;
                        // CheckParameters has already ensured that Height and Width are non-null
                        // in that case.
                        if (Option.PagePrintPaperSizeName != Ralvirix.Pslib.Ptpc.RalvirixFeature.PagePrintPaperSizeName.SameAsPageMediaSize)
                        {
                            if (mediaHeight != null)
                            {
                                XmlNode valueNode = mediaHeight.SelectSingleNode(VALUE_TAG, nm.namespace_manager);
                                // Only the Value text is replaced; the scored property and its
                                // type attribute stay as found.
                                valueNode.InnerText = Option.Height.ToString();
                            }
                            else
                            {
                                // When the property is missing, a new ScoredProperty with an
                                // integer-typed Value child is built in the print schema framework
                                // namespace and appended to the option.
                                XmlElement scoredProperty = _xmlDocPT.CreateElement(SCORED_PROPERTY_TAG,
                                    "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                                scoredProperty.SetAttribute(NAME_ATTR, String.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, PAGE_MEDIA_HEIGHT));

                                XmlElement valueElement = _xmlDocPT.CreateElement(VALUE_TAG,
                                    "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                                valueElement.SetAttribute(TYPE_ATTR, "http://www.w3.org/2001/XMLSchema-instance", XSD_INTEGER_VALUE);
                                valueElement.InnerText = Option.Height.ToString();

                                scoredProperty.AppendChild(valueElement);

                                option.AppendChild(scoredProperty);
                            }
                        }
                        else
                        {
                            // For SameAsPageMediaSize, any existing height property is dropped
                            // instead of updated.
                            if (mediaHeight != null)
                            {
                                // The path selects a ScoredProperty directly under a matching
                                // Option, which is why it can be removed as a child of that
                                // option.
                                option.RemoveChild(mediaHeight);
                            }
                        }

                        // Width repeats the height steps with MediaSizeWidth, again after the
                        // rename, so the name filter matches.
                        sb = new StringBuilder();
                        sb.Append(FEATURE_PATH);
                        sb.Append("/");
                        sb.Append(OPTION_TAG);
                        sb.AppendFormat(NAME_ATTR_FORMAT2, attrValue);
                        sb.Append("/");
                        sb.Append(SCORED_PROPERTY_TAG);
                        sb.AppendFormat(NAME_ATTR_FORMAT, nm.ralvirix_prefix, PAGE_MEDIA_WIDTH);
                        XmlNode mediaWidth = _xmlDocPT.DocumentElement.SelectSingleNode(
                            sb.ToString(), nm.namespace_manager);
                        if (Option.PagePrintPaperSizeName != Ralvirix.Pslib.Ptpc.RalvirixFeature.PagePrintPaperSizeName.SameAsPageMediaSize)
                        {
                            if (mediaWidth != null)
                            {
                                XmlNode valueNode = mediaWidth.SelectSingleNode(VALUE_TAG, nm.namespace_manager);
                                valueNode.InnerText = Option.Width.ToString();
                            }
                            else
                            {
                                XmlElement scoredProperty = _xmlDocPT.CreateElement(SCORED_PROPERTY_TAG,
                                    "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                                scoredProperty.SetAttribute(NAME_ATTR, String.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, PAGE_MEDIA_WIDTH));

                                XmlElement valueElement = _xmlDocPT.CreateElement(VALUE_TAG,
                                    "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                                valueElement.SetAttribute(TYPE_ATTR, "http://www.w3.org/2001/XMLSchema-instance", XSD_INTEGER_VALUE);
                                valueElement.InnerText = Option.Width.ToString();

                                scoredProperty.AppendChild(valueElement);

                                option.AppendChild(scoredProperty);
                            }
                        }
                        else
                        {
                            if (mediaWidth != null)
                            {
                                option.RemoveChild(mediaWidth);
                            }
                        }
                    }
                }
            }
            else
            {
                //not created yet
                XmlElement feature = _xmlDocPT.CreateElement(FEATURE_TAG,
                    "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                // Reached when the ticket has no option element under FEATURE_PATH; a new Feature
                // named from the Ralvirix prefix and KEYWORD is built to hold a single option.
                feature.SetAttribute(NAME_ATTR, String.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, KEYWORD));

                XmlElement option = _xmlDocPT.CreateElement(OPTION_TAG,
                    "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                string attrValue = String.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, Option.PagePrintPaperSizeName);
                option.SetAttribute(NAME_ATTR, attrValue);

                // Here dimensions are added only for CustomMediaSize, whereas the update branch
                // writes them for every name other than SameAsPageMediaSize.
                if (IsCustomSize(Option.PagePrintPaperSizeName))
                {
                    // Height is appended before width, so a newly built option lists
                    // MediaSizeHeight first.
                    XmlElement mediaHeight = _xmlDocPT.CreateElement(SCORED_PROPERTY_TAG,
                        "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                    mediaHeight.SetAttribute(NAME_ATTR, String.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, PAGE_MEDIA_HEIGHT));

                    XmlElement heightValue = _xmlDocPT.CreateElement(VALUE_TAG,
                        "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                    heightValue.SetAttribute(TYPE_ATTR, "http://www.w3.org/2001/XMLSchema-instance", XSD_INTEGER_VALUE);
                    heightValue.InnerText = Option.Height.ToString();

                    mediaHeight.AppendChild(heightValue);

                    option.AppendChild(mediaHeight);

                    XmlElement mediaWidth = _xmlDocPT.CreateElement(SCORED_PROPERTY_TAG,
                        "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                    mediaWidth.SetAttribute(NAME_ATTR, String.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, PAGE_MEDIA_WIDTH));

                    XmlElement widthValue = _xmlDocPT.CreateElement(VALUE_TAG,
                        "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                    widthValue.SetAttribute(TYPE_ATTR, "http://www.w3.org/2001/XMLSchema-instance", XSD_INTEGER_VALUE);
                    widthValue.InnerText = Option.Width.ToString();

                    mediaWidth.AppendChild(widthValue);

                    option.AppendChild(mediaWidth);
                }
                feature.AppendChild(option);

                // The new feature goes after all existing children of the document element.
                _xmlDocPT.DocumentElement.AppendChild(feature);
            }
        }
        
        /// <summary>
        /// Returns false, after a debug message, when Option or its name is null. For any name but
        /// SameAsPageMediaSize it also returns false when Height or Width is null. For example,
        /// CustomMediaSize with Height set but Width null fails, while SameAsPageMediaSize with
        /// both null passes.
        /// </summary>
        private bool CheckParameters()
        {
            if (Option == null)
            {
                Logger.Debug("PagePrintPaperSize is not set. PagePrintPaperSize is null");
                return false;
            }
            if (Option.PagePrintPaperSizeName == null)
            {
                Logger.Debug("PagePrintPaperSizeName is not set. ");
                return false;
            }
            if (Option.PagePrintPaperSizeName != Ralvirix.Pslib.Ptpc.RalvirixFeature.PagePrintPaperSizeName.SameAsPageMediaSize)
            {
                if (Option.Height == null)
                {
                    Logger.Debug("PagePrintPaperSizeHeight is not set. ");
                    return false;
                }
                if (Option.Width == null)
                {
                    Logger.Debug("PagePrintPaperSizeWidth is not set.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True only for CustomMediaSize; a null argument compares unequal and returns false.
        /// </summary>
        private Boolean IsCustomSize(PagePrintPaperSizeName? pagePrintPaperSizeName)
        {
            if (pagePrintPaperSizeName == Ralvirix.Pslib.Ptpc.RalvirixFeature.PagePrintPaperSizeName.CustomMediaSize
            && pagePrintPaperSizeName != null)
            {
                return true;
            }
            return false;
        }
        
    }
}

/*
 * Maps a poster feature, named with the psk prefix, to a whole sheets-per-page number held in the
 * Value under the SheetsPerPage ScoredProperty of the feature's Option. PagePosterTicket reads
 * that number into Option when it is built. UpdateXmlDocument writes Option back, either into the
 * existing Value element or, when there is none and Option has a value, by appending a full
 * Feature/Option/ScoredProperty/Value chain to the document root. PagePosterCapability collects
 * the same number from every Option of the feature in the capabilities document. Each constructor
 * sets FEATURE_PATH before any lookup, because every path starts from it.
 */
using Ralvirix.Pslib.Util;
using System.IO;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System;
using System.Xml;
using System.Xml.XPath;
using System.Text;

/// <summary>
/// ポスタ印刷のページ数
/// </summary>
namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    /// <summary>
    /// ポスタ印刷のページ数チケット情報
    /// 本チケット情報では印刷設定に、ポスタ印刷のページ数の定義を書き込みする
    /// 単体機能では該当機能の印刷設定値はnullになる
    /// </summary>   
    internal class PagePosterTicket : RalvirixFeaturePrintTicket
    {     
        // ポスタ印刷のページ数Option
        public Int32? Option { get; set; }

        /// <summary>
        /// Feature name, used with the psk prefix both in FEATURE_PATH and as the name of a newly
        /// built Feature element.
        /// </summary>
        private static string KEYWORD = "PagePoster";
        /// <summary>
        /// Name of the ScoredProperty whose Value carries the page count; it is used in the lookup
        /// filter and in newly built nodes.
        /// </summary>
        private static string SHEETS_PER_PAGE = "SheetsPerPage";

        /// <summary>
        /// FEATURE_PATH must be set before SetPagePoster, which builds its XPath from it.
        /// </summary>
        public PagePosterTicket(Stream pt_stream)
            : base(pt_stream)
        {
            FEATURE_PATH = CreateFeaturePath(nm.psk_prefix, KEYWORD);
            // Featureノードを作成する。
            CreateFeatureNode();
            // ポスタ印刷のページ数を取得する。
            SetPagePoster();
        }

        /// <summary>
        /// ポスタ印刷のページ数を取得する
        /// </summary>
        private void SetPagePoster()
        {
            // Cleared first so that a missing node, empty text or unparsable text all leave Option
            // null.
            Option = null;
            StringBuilder path = new StringBuilder();
            path.Append(FEATURE_PATH);
            path.Append("/");
            path.Append(OPTION_TAG);
            path.Append("/");
            path.Append(SCORED_PROPERTY_TAG);
            // NAME_ATTR_FORMAT, filled with the psk prefix and SHEETS_PER_PAGE, narrows the match
            // to the SheetsPerPage ScoredProperty.
            path.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, SHEETS_PER_PAGE);
            path.Append("/");
            path.AppendFormat(VALUE_TAG);
            // Only the first matching Value node is read.
            XmlNode node = _xmlDocPT.DocumentElement.SelectSingleNode(path.ToString(), nm.namespace_manager);
            if (node != null && !String.IsNullOrEmpty(node.InnerText))
            {
                try
                {
                    // Text such as "4" gives 4 and "abc" throws FormatException; a number outside
                    // the Int32 range such as "3000000000" throws OverflowException, which this
                    // catch does not handle.
                    Int32 pageNum = Int32.Parse(node.InnerText);
                    Option = pageNum;
                }
                catch (FormatException fe)
                {
                    Logger.Debug(String.Format("Failed to get PagePoster capabilities. {0}", fe.Message));
                }
            }
        }

        /// <summary>
        /// ポスタ印刷のページ数をXmlDocumentにセットする
        /// </summary>
        protected override void UpdateXmlDocument()
        {
            // First path: when the ticket already holds the Value element, its text is replaced in
            // place and nothing is appended.
            if (_xmlDocPT != null)
            {
                StringBuilder path = new StringBuilder();
                path.Append(FEATURE_PATH);
                path.Append("/");
                path.Append(OPTION_TAG);
                path.Append("/");
                path.Append(SCORED_PROPERTY_TAG);
                path.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, SHEETS_PER_PAGE);
                path.Append("/");
                path.AppendFormat(VALUE_TAG);
                XmlNode node = _xmlDocPT.DocumentElement.SelectSingleNode(path.ToString(), nm.namespace_manager);
                if (node != null && node is XmlElement)
                {
                    // A null Option's ToString gives an empty string, so this leaves the element's
                    // text empty.
                    node.InnerText = Option.ToString();
                    return;
                }
            }
            // Second path: there is no Value node yet, so the full chain must be built.
            if (_xmlDocPT != null)
            {
                // Without a value nothing is added, which leaves the ticket without this feature.
                if(!Option.HasValue)
                {
                    return;
                }
                // featureノード作成
                XmlElement featureNode = _xmlDocPT.CreateElement(
                    FEATURE_TAG,
                    "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                // All four elements are created in the Print Schema framework namespace; the
                // feature is named from the psk prefix plus KEYWORD.
                featureNode.SetAttribute(NAME_ATTR,
                    String.Format(NAME_VALUE_FORMAT, nm.psk_prefix, KEYWORD));

                // optionノード作成
                XmlElement optionNode = _xmlDocPT.CreateElement(
                    OPTION_TAG,
                    "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                
                // scoredPropertyノード作成
                XmlElement scoredPropertyNode = _xmlDocPT.CreateElement(
                    SCORED_PROPERTY_TAG,
                    "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                // Named so that the same NAME_ATTR_FORMAT filter used for reading will match it
                // later.
                scoredPropertyNode.SetAttribute(NAME_ATTR,
                    String.Format(NAME_VALUE_FORMAT, nm.psk_prefix, SHEETS_PER_PAGE));

                // valueノード作成
                XmlElement valueNode = _xmlDocPT.CreateElement(
                    VALUE_TAG,
                    "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                // The type attribute is placed in the XML Schema instance namespace and marks the
                // value with the base class's integer type constant.
                valueNode.SetAttribute(TYPE_ATTR, "http://www.w3.org/2001/XMLSchema-instance", RalvirixFeaturePrintTicket.XSD_INTEGER_VALUE);
                // An Option of 4 is written as the text "4".
                valueNode.InnerText = Option.ToString();

                // ノード追加
                scoredPropertyNode.AppendChild(valueNode);
                optionNode.AppendChild(scoredPropertyNode);
                featureNode.AppendChild(optionNode);
                // Elements are nested from the inside out and attached to the root last.
                _xmlDocPT.DocumentElement.AppendChild(featureNode);
            }
        }
    }
    
    /// <summary>
    /// ポスタ印刷のページ数情報
    /// 本機能情報では対応する1ページあたりの印刷シート数を設定可能な値として保存する
    /// </summary>
    internal class PagePosterCapability : RalvirixFeaturePrintCapabilities
    {
        /// <summary>
        /// Page counts in the order their Option nodes appear; repeated numbers are kept.
        /// </summary>
        private List<Int32> _capabilities = new List<Int32>();
        /// <summary>
        /// Read-only wrapper over the live list, so callers cannot change it.
        /// </summary>
        internal ReadOnlyCollection<Int32> Capabilities { get { return _capabilities.AsReadOnly(); } }
        private static string KEYWORD = "PagePoster";
        private static string SHEETS_PER_PAGE = "SheetsPerPage";

        /// <summary>
        /// Capabilities is complete once the constructor returns.
        /// </summary>
        internal PagePosterCapability(Stream pc_stream)
            : base(pc_stream)
        {
            FEATURE_PATH = CreateFeaturePath(nm.psk_prefix, KEYWORD);
            // Runs after FEATURE_PATH is set because the Option query is built from it.
            SetCapabilities();
        }

        /// <summary>
        /// ポスタ印刷のページ数の値をリストに格納
        /// </summary>
        private void SetCapabilities()
        {
            try
            {
                StringBuilder path = new StringBuilder();
                path.Append(FEATURE_PATH);
                path.Append("/");
                path.Append(OPTION_TAG);
                // Every Option of the feature is selected; an empty result lets the loop below run
                // zero times.
                XmlNodeList optionNodeList = _xmlDocument_pc.DocumentElement.SelectNodes(path.ToString(), nm.namespace_manager);

                // The builder is cleared and reused for a relative path that is evaluated from
                // each Option element.
                path.Remove(0, path.Length);
                path.Append(SCORED_PROPERTY_TAG);
                path.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, SHEETS_PER_PAGE);
                path.Append("/");
                path.AppendFormat(VALUE_TAG);
                foreach (XmlNode node in optionNodeList)
                {
                    // Only the first SheetsPerPage Value under each Option is read.
                    XmlNode valueNode = ((XmlElement)node).SelectSingleNode(path.ToString(), nm.namespace_manager);
                    // An Option whose Value is missing or empty adds nothing.
                    if (valueNode != null && !String.IsNullOrEmpty(valueNode.InnerText))
                    {
                        try
                        {
                            // A number outside the Int32 range throws OverflowException, which the
                            // catch below does not handle.
                            Int32 pageNum = Int32.Parse(valueNode.InnerText);
                            _capabilities.Add(pageNum);
                        }
                        catch (FormatException fe)
                        {
                            // An unparsable entry is logged and skipped, and the loop goes on with
                            // the next Option.
                            Logger.Debug(String.Format("Failed to get PagePoster capabilities. {0}", fe.Message));
                        }
                        
                    }
                }
            }
            catch (XPathException xpe)
            {
                // An XPath error stops collection, but numbers already added stay in the list.
                Logger.Debug(xpe.Message);
            }


        }
    }
}

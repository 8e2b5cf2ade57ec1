/*
 * Maps one vendor-prefixed print feature between the XML print ticket and print capabilities
 * documents and the nullable enum PagePlaneSelectK. The ticket class reads the selected option's
 * name attribute into Option when it is built. UpdateXmlDocument later writes Option back, either
 * by rewriting an existing Option element or, when there is none and Option has a value, by
 * appending a new Feature/Option pair to the document root. The capability class gathers every
 * option name under the same feature path and keeps those that map to the enum, in document order.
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
/// ページ表面の1面目白黒選択
/// </summary>
namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    // PagePlaneSelectK
    internal class PagePlaneSelectKTicket : RalvirixFeaturePrintTicket
    {     
        // ページ表面の1面目白黒選択Option
        public PagePlaneSelectK? Option { get; set; }

        /// <summary>
        /// Combined with the vendor prefix to form FEATURE_PATH, and used as the Feature element's
        /// name when a new node has to be built.
        /// </summary>
        private static string KEYWORD = "PagePlaneSelectK";

        /// <summary>
        /// FEATURE_PATH is assigned first because SetPagePlaneSelectK builds its XPath from it.
        /// </summary>
        public PagePlaneSelectKTicket(Stream pt_stream)
            : base(pt_stream)
        {
            FEATURE_PATH = CreateFeaturePath(nm.ralvirix_prefix, KEYWORD);
            // Featureノードを作成する
            CreateFeatureNode();
            // ページ表面の1面目白黒選択を取得する
            SetPagePlaneSelectK();
        }

        /// <summary>
        /// ページ表面の1面目白黒選択を取得する
        /// </summary>
        private void SetPagePlaneSelectK()
        {
            // Cleared first so that a ticket with no Option element for this feature leaves Option
            // null.
            Option = null;
            String path = FEATURE_PATH + "/" + OPTION_TAG;
            // Only the first Option element under the feature is read; any later ones are ignored.
            XmlNode optionNode = _xmlDocPT.DocumentElement.SelectSingleNode(path, nm.namespace_manager);
            if (optionNode != null)
            {
                // nameを取得する
                String name = ((XmlElement)optionNode).GetAttribute(NAME_ATTR);
                // The base helper's result is cast to the nullable enum, so a null result leaves
                // Option null.
                Option = (PagePlaneSelectK?)GetEnumValue(typeof(PagePlaneSelectK), name);
            }
        }

        /// <summary>
        /// ページ表面の1面目白黒選択をXmlDocumentにセットする
        /// </summary>
        protected override void UpdateXmlDocument()
        {
            // First path: when the ticket already holds an Option element for this feature, its
            // name attribute is rewritten in place and nothing is appended.
            if (_xmlDocPT != null)
            {
                String path = FEATURE_PATH + "/" + OPTION_TAG;
                XmlNode optionNode = _xmlDocPT.DocumentElement.SelectSingleNode(path, nm.namespace_manager);
                // This rewrite also runs when Option is null; String.Format then puts an empty
                // string where the value would go.
                if (optionNode != null && optionNode is XmlElement)
                {
                    ((XmlElement)optionNode).SetAttribute(NAME_ATTR,
                        String.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, Option));
                    return;
                }
            }
            // Second path: no Option element exists yet, so a full Feature/Option pair must be
            // created.
            if (_xmlDocPT != null)
            {
                // A null Option adds nothing, which leaves the ticket without this feature.
                if(IsChanged() == false)
                {
                    return;
                }

                // featureノードを作成する
                XmlElement featureNode = _xmlDocPT.CreateElement(
                FEATURE_TAG,
                "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                // The Feature element is created in the Print Schema framework namespace and named
                // from the vendor prefix plus KEYWORD.
                featureNode.SetAttribute(NAME_ATTR,
                    String.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, KEYWORD));

                // optionノードを作成する
                XmlElement optionNode = _xmlDocPT.CreateElement(
                    OPTION_TAG,
                    "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                // The option's name is the vendor prefix plus the enum member name that Option
                // formats to.
                optionNode.SetAttribute(NAME_ATTR,
                    String.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, Option));

                // ページ表面の1面目白黒選択をセットする             
                featureNode.AppendChild(optionNode);
                // _xmlDocPTにDocumentElementに追加する
                _xmlDocPT.DocumentElement.AppendChild(featureNode);
            }
        }

        /// <summary>
        /// ページ表面の1面目白黒選択が設定されているかを判定する
        /// </summary>
        private bool IsChanged()
        {
            // Reports only whether Option holds a value, not whether it differs from what was read
            // from the ticket.
            if(Option.HasValue)
            {
                return true;
            }
            return false;
        }       
    }



    /// <summary>
    /// ページ表面の1面目白黒選択機能情報
    /// 本機能情報では対応するページ表面の1面目白黒選択を設定可能な値として保存する
    /// </summary>
    internal class PagePlaneSelectKCapability : RalvirixFeaturePrintCapabilities
    {     
        /// <summary>
        /// Supported values in the order their nodes appear; a value listed twice in the document
        /// is stored twice.
        /// </summary>
        private List<PagePlaneSelectK> _capabilities = new List<PagePlaneSelectK>();
        /// <summary>
        /// Read-only wrapper over the live list, so callers cannot add to it.
        /// </summary>
        internal ReadOnlyCollection<PagePlaneSelectK> Capabilities { get { return _capabilities.AsReadOnly(); } }
        private static string KEYWORD = "PagePlaneSelectK";
       
        /// <summary>
        /// All parsing happens here, so Capabilities is complete once the constructor returns;
        /// FEATURE_PATH must be set before GetOptionNodes uses it.
        /// </summary>
        internal PagePlaneSelectKCapability(Stream pc_stream)
            : base(pc_stream)
        {
            FEATURE_PATH = CreateFeaturePath(nm.ralvirix_prefix, KEYWORD);

            // ページ表面の1面目白黒選択の値をリストに格納
            XmlNodeList optionNodeList = GetOptionNodes(_xmlDocument_pc);
            // A rejected XPath gives null here, and Capabilities stays empty.
            if (optionNodeList == null) return;

            Type enumType;
            string optionValue;
            PagePlaneSelectK? capabilityEnum;
            foreach (XmlNode node in optionNodeList)
            {
                enumType = typeof(PagePlaneSelectK);
                // Value is the node's own text: an attribute node's value, or null for an element.
                optionValue = node.Value;
                // OptionのValueは"ralvirix:[IdString]"形式なので[IdString]部分のみを取得する

                capabilityEnum = (PagePlaneSelectK?)GetValueFromOptionNode(enumType, optionValue);
                // Values the helper cannot map are logged at error level and skipped, so one bad
                // option does not stop the loop.
                if (!capabilityEnum.HasValue)
                {
                    Logger.Error(String.Format("PagePlaneSelectK{0} is not supported.", optionValue));
                    continue;
                }

                _capabilities.Add(capabilityEnum.Value);
            }
        }

        /// <summary>
        /// XmlDocumentからOption ノードのリストを取得する
        /// </summary>
        /// <param name="xmldoc_pc">printcapability.xml XmlDocument</param>
        /// <returns>Option　ノードのリスト</returns>
        private XmlNodeList GetOptionNodes(XmlDocument xmldoc_pc)
        {            
            // Stays null only when the XPath is rejected; a query that matches nothing returns an
            // empty list, and the caller's loop then does not run.
            XmlNodeList nodeList = null;
            try
            {
                StringBuilder path = new StringBuilder();
                path.Append(FEATURE_PATH);
                path.Append("/");
                path.Append(OPTION_TAG);
                path.Append("/");
                path.Append(NAME_ATTR);
                // The path is FEATURE_PATH, OPTION_TAG and NAME_ATTR joined by "/", evaluated from
                // the document element with the shared namespace manager so the prefixes resolve.
                nodeList = xmldoc_pc.DocumentElement.SelectNodes(path.ToString(),nm.namespace_manager);
            }
            catch (XPathException xpe)
            {
                // Only XPathException is caught, and its message goes to the debug log.
                Logger.Debug(xpe.Message);
            }
            return nodeList;
        }

      
    }
}

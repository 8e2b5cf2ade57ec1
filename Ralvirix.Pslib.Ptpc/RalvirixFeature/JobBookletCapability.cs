/*
 * Reads the booklet settings a printer offers from the PrintCapabilities XML held by the base
 * class and exposes them as read-only lists. The constructor builds FEATURE_PATH from the vendor
 * prefix and the JobBooklet keyword, then fills three lists: the JobBooklet options, then the
 * BookletPageOrder and BookletMixedDirectionLayout features nested under it. Each list is filled
 * the same way: a Get...Nodes method builds an XPath to the option name attributes, and the
 * matching Set... method turns each attribute value into an enum member through
 * GetValueFromOptionNode, logging and skipping any value that does not convert.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Ralvirix.Pslib.Util;

namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    #region JobBookletCapability
    /// <summary>
    /// Booklet情報
    /// </summary>
    internal class JobBookletCapability : RalvirixFeaturePrintCapabilities
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="pc_stream">PrintCapabilities.xmlを格納しているストリーム</param>
        internal JobBookletCapability(Stream pc_stream) : base(pc_stream)
        {
            // FEATURE_PATH must be assigned before the three Set calls, because every node query
            // builds its XPath from it; each call fills its own list.
            FEATURE_PATH = CreateFeaturePath(nm.ralvirix_prefix, KEYWORD);
            SetJobBookletCapability();
            SetBookletPageOrderCapability();
            SetBookletMixedDirectionLayoutCapability();
        }

        #region メンバ
        /// <summary>
        /// Booklet属性一覧
        /// </summary>
        private List<JobBooklet> _capabilities = new List<JobBooklet>();
        #endregion

        #region プロパティ
        /// <summary>
        /// Booklet属性
        /// </summary>
        internal ReadOnlyCollection<JobBooklet> Capabilities
        {
            // A new wrapper is made on each read; callers can enumerate the list but cannot add to
            // or remove from it.
            get { return new ReadOnlyCollection<JobBooklet>(_capabilities); }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// JobBooklet機能をキャパリストにセット
        /// </summary>
        private void SetJobBookletCapability()
        {
            XmlNodeList list = GetJobBookletNodes();
            // A null list means the XPath query threw and was logged; a query that matches nothing
            // yields an empty list, and _capabilities also stays empty.
            if (list == null) return;            
            foreach (XmlNode e in list)
            {
                Type type = typeof(JobBooklet);
                // The nodes are attribute nodes, so Value is the attribute text, the option name
                // as written in the XML.
                string value = e.Value;
                JobBooklet? fo = (JobBooklet?)GetValueFromOptionNode(type, value);
                // A null result means the option name has no matching JobBooklet member.
                if (!fo.HasValue)
                {
                    // An unknown option is logged and skipped, so the remaining options are still
                    // read.
                    Logger.Error(string.Format("JobBooklet:{0} is not supported.", value));
                    continue;
                }
                _capabilities.Add(fo.Value);
            }
        }

        /// <summary>
        /// JobBooklet機能ノードリストを取得
        /// </summary>
        /// <returns></returns>
        private XmlNodeList GetJobBookletNodes()
        {
            XmlNodeList list = null;
            try
            {
                StringBuilder path = new StringBuilder();
                path.Append(FEATURE_PATH);
                path.Append("/");
                path.Append(OPTION_TAG);
                path.Append("/");
                path.Append(NAME_ATTR);
                // The path selects the name attribute of each option directly under the JobBooklet
                // feature; the namespace manager resolves the prefixes in the path.
                list = _xmlDocument_pc.DocumentElement.SelectNodes(path.ToString(), nm.namespace_manager);
            }
            catch (XPathException xpe)
            {
                // Only XPathException is caught, and it is logged at debug level; the method then
                // returns null, which the caller treats as no options.
                Logger.Debug(xpe.Message);
            }
            return list;
        }

        /// <summary>
        /// JobBooklet機能キーワード
        /// </summary>
        private static string KEYWORD = "JobBooklet";


        #region BookletPageOrder
        /// <summary>
        /// BookletPageOrder機能をキャパリストにセット
        /// </summary>
        private void SetBookletPageOrderCapability()
        {
            XmlNodeList list = GetBookletPageOrderNodes();
            if (list == null) return;
            foreach (XmlNode e in list)
            {
                Type type = typeof(BookletPageOrder);
                string value = e.Value;
                // Same conversion as for JobBooklet, against the BookletPageOrder enum; a null
                // result means the name has no matching member.
                BookletPageOrder? fo = (BookletPageOrder?)GetValueFromOptionNode(type, value);
                if (!fo.HasValue)
                {
                    Logger.Error(string.Format("BookletPageOrder{0} is not supported.", value));
                    continue;
                }
                // Only converted values are added, so this list can be shorter than the number of
                // option nodes found.
                _bookletPageOrderCaps.Add(fo.Value);
            }
        }

        /// <summary>
        /// BookletPageOrder機能ノードリストを取得
        /// </summary>
        /// <returns></returns>
        private XmlNodeList GetBookletPageOrderNodes()
        {
            XmlNodeList list = null;
            try
            {
                StringBuilder path = new StringBuilder();
                path.Append(FEATURE_PATH);
                path.Append("/");
                path.Append(FEATURE_TAG);
                // NAME_ATTR_FORMAT is filled with the prefix and the BookletPageOrder keyword, so
                // the path selects only the nested feature of that name. Its option names are then
                // selected as in GetJobBookletNodes.
                path.AppendFormat(NAME_ATTR_FORMAT, nm.ralvirix_prefix, BOOKLET_PAGE_ORDER);
                path.Append("/");
                path.Append(OPTION_TAG);
                path.Append("/");
                path.Append(NAME_ATTR);
                list = _xmlDocument_pc.DocumentElement.SelectNodes(path.ToString(), nm.namespace_manager);
            }
            catch (XPathException xpe)
            {
                Logger.Debug(xpe.Message);
            }
            return list;
        }

        /// <summary>
        /// BookletPageOrder機能キーワード
        /// </summary>
        private static string BOOKLET_PAGE_ORDER = "BookletPageOrder";

        /// <summary>
        /// Booklet折り順
        /// </summary>
        private List<BookletPageOrder> _bookletPageOrderCaps = new List<BookletPageOrder>();

        /// <summary>
        /// Booklet折り順
        /// </summary>
        internal ReadOnlyCollection<BookletPageOrder> BookletPageOrderCaps
        {
            // Wraps the live list the same way as Capabilities.
            get { return new ReadOnlyCollection<BookletPageOrder>(_bookletPageOrderCaps); }
        }
        #endregion
        #region プロパティ
        /// <summary>
        /// Booklet異方向積載
        /// </summary>
        internal ReadOnlyCollection<BookletMixedDirectionLayout> BookletMixedDirectionLayoutCaps
        {
            // Wraps the live list; it is empty if the nested feature was not found or none of its
            // options converted.
            get { return new ReadOnlyCollection<BookletMixedDirectionLayout>(_bookletMixedDirectionLayoutCaps); }
        }
        #endregion
        /// <summary>
        /// BookletMixedDirectionLayout機能をキャパリストにセット
        /// </summary>
        private void SetBookletMixedDirectionLayoutCapability()
        {
            XmlNodeList list = GetBookletMixedDirectionLayoutNodes();
            if (list == null) return;
            foreach (XmlNode e in list)
            {
                Type type = typeof(BookletMixedDirectionLayout);
                string value = e.Value;
                // Converts against the BookletMixedDirectionLayout enum; a null result is logged
                // and skipped below.
                BookletMixedDirectionLayout? fo = (BookletMixedDirectionLayout?)GetValueFromOptionNode(type, value);
                if (!fo.HasValue)
                {
                    Logger.Error(string.Format("BookletMixedDirectionLayout{0} is not supported.", value));
                    continue;
                }
                _bookletMixedDirectionLayoutCaps.Add(fo.Value);
            }
        }

        /// <summary>
        /// BookletMixedDirectionLayout機能ノードリストを取得
        /// </summary>
        /// <returns></returns>
        private XmlNodeList GetBookletMixedDirectionLayoutNodes()
        {
            XmlNodeList list = null;
            try
            {
                StringBuilder path = new StringBuilder();
                path.Append(FEATURE_PATH);
                path.Append("/");
                path.Append(FEATURE_TAG);
                // The nested feature is chosen through BOOKKET_MIXED_DIRECTION_LAYOUT, so this
                // query matches only a feature whose name uses the prefix plus that keyword's
                // text.
                path.AppendFormat(NAME_ATTR_FORMAT, nm.ralvirix_prefix, BOOKKET_MIXED_DIRECTION_LAYOUT);
                path.Append("/");
                path.Append(OPTION_TAG);
                path.Append("/");
                path.Append(NAME_ATTR);
                list = _xmlDocument_pc.DocumentElement.SelectNodes(path.ToString(), nm.namespace_manager);
            }
            catch (XPathException xpe)
            {
                // As in the other Get methods, the error is only logged and null is returned,
                // which leaves this list empty.
                Logger.Debug(xpe.Message);
            }
            return list;
        }

        /// <summary>
        /// BookletMixedDirectionLayout機能キーワード
        /// </summary>
        private static string BOOKKET_MIXED_DIRECTION_LAYOUT = "BookletMixedDirectionLayout";

        /// <summary>
        /// Booklet異方向積載
        /// </summary>
        private List<BookletMixedDirectionLayout> _bookletMixedDirectionLayoutCaps = new List<BookletMixedDirectionLayout>();
        #endregion
    }
    #endregion
}

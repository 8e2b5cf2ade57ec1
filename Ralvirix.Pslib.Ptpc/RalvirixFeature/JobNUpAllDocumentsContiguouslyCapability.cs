/*
 * Reads the PrintCapabilities XML for the JobNUpAllDocumentsContiguously feature and collects the
 * choices it offers into five lists: integer page counts, plus the options of the nested
 * PresentationDirection, Border, Frame and NUpMixedDirectionLayout features. The constructor
 * builds the feature's XPath root first and then runs each Set…Capability method once. Each of
 * those methods pairs with a Get…Nodes helper, which joins that root with the base class's tag
 * constants and queries the loaded document. A failed query yields null and leaves its list empty,
 * while entries that cannot be parsed or are not supported are logged and skipped. The lists are
 * filled only during construction and are exposed through read-only wrappers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Printing;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
	/// <summary>
	/// PrintCapablities内のJobNUpAllDocumentsContiguouslyの機能を解析するクラス
	/// </summary>
    internal class JobNUpAllDocumentsContiguouslyCapability : RalvirixFeaturePrintCapabilities
    {
        #region メンバー変数
    	/// <summary>
    	/// Feature name that CreateFeaturePath joins with the psk prefix to form the XPath root of
    	/// every query in this class.
    	/// </summary>
    	private static string KEYWORD = "JobNUpAllDocumentsContiguously";
    	/// <summary>
    	/// Nested feature names used in name-attribute predicates. PresentationDirection is matched
    	/// with the psk prefix, while Border, Frame and NUpMixedDirectionLayout are matched with
    	/// the ralvirix prefix in their Get…Nodes queries.
    	/// </summary>
    	private static string PRESENTATION_DIRECTION = "PresentationDirection";
        private static string BORDER = "Border";
        private static string FRAME = "Frame";
        private static string NUP_MIXED_DIRECTION_LAYOUT = "NUpMixedDirectionLayout";
        
        // 解析した結果のcapabilitiesリスト
        private List<int> _capabilities = new List<int>();
        /// <summary>
        /// There is one list per nested feature, each holding the enum values that
        /// GetValueFromOptionNode recognised, in document order. An option name that appears twice
        /// in the XML is added twice.
        /// </summary>
        private List<PresentationDirection> _presentationDirections = new List<PresentationDirection>();
        private List<Border> _borders = new List<Border>();
        private List<Frame> _frame = new List<Frame>();
        private List<NUpMixedDirectionLayout> _nUpMixedDirectionLayouts = new List<NUpMixedDirectionLayout>();
        #endregion

        #region コンストラクタ
        /// <summary>
        /// PrintCapabilitiesのストリームを受取り、設定可能なJobNUpAllDocumentsContiguouslyを解析する
        /// </summary>
        /// <param name="pc_stream">PrintCapabilitiesのストリーム</param>
        public JobNUpAllDocumentsContiguouslyCapability(Stream pc_stream) : base(pc_stream)
        {
            // FEATURE_PATH must be set before the Set…Capability calls, because every Get…Nodes
            // helper starts its XPath from it.
            this.FEATURE_PATH = CreateFeaturePath(nm.psk_prefix, KEYWORD);
			
            // 設定可能な値を解析して、メンバー変数に取得
            SetPagesPerSheetCapability();
            // Each call runs its own query and fills only its own list, so a failed or empty query
            // for one feature does not affect the others.
            SetPresentationDirectiontCapability();
            SetBorderCapability();
            SetFrameCapability();
            SetNUpMixedDirectionLayoutCapability();
        }
        #endregion

        #region プライベートメソッド
        /// <summary>
        /// Parses each Value node's text as an int. For example, nodes "1", "4" and "x" give
        /// _capabilities [1, 4] and a debug log for "x". Empty texts are skipped without logging.
        /// </summary>
        private void SetPagesPerSheetCapability()
        {
        	XmlNodeList value_nodelist = GetPagesPerSheetNodes();
            if (value_nodelist == null)
            {
                return;
            }
            foreach (XmlNode node in value_nodelist)
            {
                string value = node.InnerText;
                if (!string.IsNullOrEmpty(value))
                {
                    try
                    {
                        int intValue = int.Parse(value);
                        _capabilities.Add(intValue);
                    }
                    catch (FormatException e)
                    {
                        Util.Logger.Debug(e.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Builds FEATURE_PATH followed by the option, scored-property and value tags, with no name
        /// predicate. SelectNodes therefore returns the Value under every scored property of every
        /// option. An invalid expression is logged at debug level and null is returned.
        /// </summary>
        private XmlNodeList GetPagesPerSheetNodes()
        {
            XmlNodeList nodeList = null;
            try
            {
                StringBuilder sb1 = new StringBuilder();
                sb1.Append(this.FEATURE_PATH);
                sb1.Append("/");
                sb1.Append(OPTION_TAG);
                sb1.Append("/");
                sb1.Append(SCORED_PROPERTY_TAG);
                sb1.Append("/");
                sb1.Append(VALUE_TAG);
                nodeList = _xmlDocument_pc.DocumentElement.SelectNodes(sb1.ToString(), nm.namespace_manager);
            }
            catch (XPathException e)
            {
                Util.Logger.Debug(e.Message);
            }
            return nodeList;
        }
        /// <summary>
        /// Reads the Value of each option name node and maps it to a PresentationDirection through
        /// GetValueFromOptionNode. A null result is logged as an error and not added. The nullable
        /// cast requires the helper to return null or a boxed value of the requested enum type.
        /// </summary>
        private void SetPresentationDirectiontCapability()
        {
        	XmlNodeList node_option_nodelist = GetPresentationDirectionNodes();
            if (node_option_nodelist == null)
            {
                return;
            }
            foreach (XmlNode node_option in node_option_nodelist)
            {
                Type enumType = typeof(PresentationDirection);
                string value = node_option.Value;
                PresentationDirection? output = (PresentationDirection?)GetValueFromOptionNode(enumType, value);
                if (output == null)
                {
                    Util.Logger.Error(string.Format("PresentationDirection{0} is not supported.", value));
                }
                else
                {
                    _presentationDirections.Add((PresentationDirection)output);
                }
            }
        }
        /// <summary>
        /// The query runs from FEATURE_PATH to the nested feature element filtered by
        /// NAME_ATTR_FORMAT with the psk prefix and PresentationDirection, and then to its options'
        /// name nodes. On XPathException it returns null, which the caller treats as having no
        /// options.
        /// </summary>
        private XmlNodeList GetPresentationDirectionNodes()
        {
            XmlNodeList nodeList = null;
            try
            {
                StringBuilder sb1 = new StringBuilder();
                sb1.Append(this.FEATURE_PATH);
                sb1.Append("/");
                sb1.Append(FEATURE_TAG);
                sb1.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, PRESENTATION_DIRECTION);
                sb1.Append("/");
                sb1.Append(OPTION_TAG);
                sb1.Append("/");
                sb1.Append(NAME_ATTR);
                nodeList = _xmlDocument_pc.DocumentElement.SelectNodes(sb1.ToString(), nm.namespace_manager);
            }
            catch (XPathException e)
            {
                Util.Logger.Debug(e.Message);
            }
            return nodeList;
        }
        /// <summary>
        /// Follows the same pattern as the PresentationDirection reader, but for Border: recognised
        /// names are appended to _borders, and unrecognised ones are logged as errors and skipped.
        /// </summary>
        private void SetBorderCapability()
        {
        	XmlNodeList node_option_nodelist = GetBorderNodes();
            if (node_option_nodelist == null)
            {
                return;
            }
            foreach (XmlNode node_option in node_option_nodelist)
            {
                Type enumType = typeof(Border);
                string value = node_option.Value;
                Border? output = (Border?)GetValueFromOptionNode(enumType, value);
                if (output == null)
                {
                    Util.Logger.Error(string.Format("Border{0} is not supported.", value));
                }
                else
                {
                    _borders.Add((Border)output);
                }
            }
        }
        /// <summary>
        /// Same pattern for Frame options, filling _frame.
        /// </summary>
        private void SetFrameCapability()
        {
        	XmlNodeList node_option_nodelist = GetFrameNodes();
            if (node_option_nodelist == null)
            {
                return;
            }
            foreach (XmlNode node_option in node_option_nodelist)
            {
                Type enumType = typeof(Frame);
                string value = node_option.Value;
                Frame? output = (Frame?)GetValueFromOptionNode(enumType, value);
                if (output == null)
                {
                    Util.Logger.Error(string.Format("Frame{0} is not supported.", value));
                }
                else
                {
                    _frame.Add((Frame)output);
                }
            }
        }
        /// <summary>
        /// Same pattern for NUpMixedDirectionLayout options, filling _nUpMixedDirectionLayouts.
        /// </summary>
        private void SetNUpMixedDirectionLayoutCapability()
        {
        	XmlNodeList node_option_nodelist = GetNUpMixedDirectionLayoutNodes();
            if (node_option_nodelist == null)
            {
                return;
            }
            foreach (XmlNode node_option in node_option_nodelist)
            {
                Type enumType = typeof(NUpMixedDirectionLayout);
                string value = node_option.Value;
                NUpMixedDirectionLayout? output = (NUpMixedDirectionLayout?)GetValueFromOptionNode(enumType, value);
                if (output == null)
                {
                    Util.Logger.Error(string.Format("NUpMixedDirectionLayout{0} is not supported.", value));
                }
                else
                {
                    _nUpMixedDirectionLayouts.Add((NUpMixedDirectionLayout)output);
                }
            }
        }
        /// <summary>
        /// Differs from GetPresentationDirectionNodes only in using the ralvirix prefix and the
        /// Border name in the feature predicate.
        /// </summary>
        private XmlNodeList GetBorderNodes()
        {
            XmlNodeList nodeList = null;
            try
            {
                StringBuilder sb1 = new StringBuilder();
                sb1.Append(this.FEATURE_PATH);
                sb1.Append("/");
                sb1.Append(FEATURE_TAG);
                sb1.AppendFormat(NAME_ATTR_FORMAT, nm.ralvirix_prefix, BORDER);
                sb1.Append("/");
                sb1.Append(OPTION_TAG);
                sb1.Append("/");
                sb1.Append(NAME_ATTR);
                nodeList = _xmlDocument_pc.DocumentElement.SelectNodes(sb1.ToString(), nm.namespace_manager);
            }
            catch (XPathException e)
            {
                Util.Logger.Debug(e.Message);
            }
            return nodeList;
        }
        /// <summary>
        /// Same query shape as GetBorderNodes, with Frame as the nested feature name.
        /// </summary>
        private XmlNodeList GetFrameNodes()
        {
            XmlNodeList nodeList = null;
            try
            {
                StringBuilder sb1 = new StringBuilder();
                sb1.Append(this.FEATURE_PATH);
                sb1.Append("/");
                sb1.Append(FEATURE_TAG);
                sb1.AppendFormat(NAME_ATTR_FORMAT, nm.ralvirix_prefix, FRAME);
                sb1.Append("/");
                sb1.Append(OPTION_TAG);
                sb1.Append("/");
                sb1.Append(NAME_ATTR);
                nodeList = _xmlDocument_pc.DocumentElement.SelectNodes(sb1.ToString(), nm.namespace_manager);
            }
            catch (XPathException e)
            {
                Util.Logger.Debug(e.Message);
            }
            return nodeList;
        }
        /// <summary>
        /// Same query shape as GetBorderNodes, with NUpMixedDirectionLayout as the nested feature
        /// name.
        /// </summary>
        private XmlNodeList GetNUpMixedDirectionLayoutNodes()
        {
            XmlNodeList nodeList = null;
            try
            {
                StringBuilder sb1 = new StringBuilder();
                sb1.Append(this.FEATURE_PATH);
                sb1.Append("/");
                sb1.Append(FEATURE_TAG);
                sb1.AppendFormat(NAME_ATTR_FORMAT, nm.ralvirix_prefix, NUP_MIXED_DIRECTION_LAYOUT);
                sb1.Append("/");
                sb1.Append(OPTION_TAG);
                sb1.Append("/");
                sb1.Append(NAME_ATTR);
                nodeList = _xmlDocument_pc.DocumentElement.SelectNodes(sb1.ToString(), nm.namespace_manager);
            }
            catch (XPathException e)
            {
                Util.Logger.Debug(e.Message);
            }
            return nodeList;
        }
        #endregion

        #region プロパティ
        /// <summary>
        /// JobNUpAllDocumentsContiguouslyはreadOnlyで取得できる
        /// </summary>
        public ReadOnlyCollection<int> Capabilities
        {
            // Each get wraps the live list in a new ReadOnlyCollection. Callers cannot modify the
            // wrapper, but they see the same contents, which do not change after construction.
            get { return new ReadOnlyCollection<int>(_capabilities); }
        }
        /// <summary>
        /// The collection is empty when the query failed or when no option name was recognised; the
        /// same holds for the three collections below.
        /// </summary>
        public ReadOnlyCollection<PresentationDirection> PresentationDirections
        {
            get { return new ReadOnlyCollection<PresentationDirection>(_presentationDirections); }
        }
        public ReadOnlyCollection<Border> Borders
        {
            get { return new ReadOnlyCollection<Border>(_borders); }
        }
        public ReadOnlyCollection<Frame> Frames
        {
            get { return new ReadOnlyCollection<Frame>(_frame); }
        }
        public ReadOnlyCollection<NUpMixedDirectionLayout> NUpMixedDirectionLayouts
        {
            get { return new ReadOnlyCollection<NUpMixedDirectionLayout>(_nUpMixedDirectionLayouts); }
        }
        #endregion
    }
}

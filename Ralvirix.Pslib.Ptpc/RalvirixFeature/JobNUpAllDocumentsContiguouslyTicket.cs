/*
 * Reads the JobNUpAllDocumentsContiguously settings from a PrintTicket into a
 * JobNUpAllDocumentsContiguouslySettings object and writes that object back into the ticket XML.
 * The constructor sets FEATURE_PATH and calls CreateFeatureNode. It then runs each Set… reader,
 * which nulls its field and fills it from a single-node XPath query. Callers can edit or replace
 * the settings through JobNUpAllDocumentsContiguouslySet. UpdateXmlDocument then either rewrites
 * the existing feature's options in place or, when the feature is absent and something is set,
 * builds a new feature element and appends it to the ticket root.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    internal class JobNUpAllDocumentsContiguouslyTicket : RalvirixFeaturePrintTicket
    {
	    #region メンバ変数
	    /// <summary>
	    /// Feature name joined with the psk prefix by CreateFeaturePath. It is also written as the
	    /// name of a newly built feature element.
	    /// </summary>
	    private static string KEYWORD = "JobNUpAllDocumentsContiguously";
	    /// <summary>
	    /// Name of the scored property that holds the page count. It is used in the read predicate
	    /// and as the name attribute of a created scored-property element.
	    /// </summary>
	    private static string PAGES_PER_SHEET = "PagesPerSheet";
	    /// <summary>
	    /// PresentationDirection is named with the psk prefix. Border, Frame and
	    /// NUpMixedDirectionLayout use the ralvirix prefix for both their feature names and their
	    /// option names.
	    /// </summary>
	    private static string PRESENTATION_DIRECTION = "PresentationDirection";
	    private static string BORDER = "Border";
	    private static string FRAME = "Frame";
	    private static string NUP_MIXED_DIRECTION_LAYOUT = "NUpMixedDirectionLayout";
	    /// <summary>
	    /// The setter replaces the whole settings object. UpdateXmlDocument writes whatever object
	    /// is current, so values read by the constructor are not kept when a new object is
	    /// assigned.
	    /// </summary>
	    internal JobNUpAllDocumentsContiguouslySettings JobNUpAllDocumentsContiguouslySet
	    {
	    	get
	        { 
	            return this._jobNUpAllDocumentsContiguouslySet;
	        }
	        set
	        {
	            this._jobNUpAllDocumentsContiguouslySet = value;
	        }
	    }
	    /// <summary>
	    /// Starts as a fresh settings object. The constructor's readers then overwrite each of its
	    /// five fields, leaving null where the ticket lacks a value.
	    /// </summary>
	    private JobNUpAllDocumentsContiguouslySettings _jobNUpAllDocumentsContiguouslySet = new JobNUpAllDocumentsContiguouslySettings();
	    #endregion

        #region コンストラクタ
        /// <summary>
        /// PrintTicket を基にTicketオブジェクトを作成する
        /// </summary>
        /// <param name="pt_stream">PrintTicketのストリーム</param>
        internal JobNUpAllDocumentsContiguouslyTicket(Stream pt_stream) : base(pt_stream)
        {
            // メンバ変数作成
            this.FEATURE_PATH = CreateFeaturePath(nm.psk_prefix, KEYWORD);

            // _xmlDoc_pc 作成
            CreateFeatureNode();

            // Ticket情報取得
            SetPagesPerSheet();
            // Each reader resets its own field to null before querying. A missing node therefore
            // leaves that field null rather than keeping the settings object's initial value.
            SetPresentationDirection();
            SetBorder();
            SetFrame();
            SetNUpMixedDirectionLayout();
        }

        #endregion

        #region プライベートメソッド
        /// <summary>
        /// PagesPerSheetの設定を取得する
        /// </summary>
        private void SetPagesPerSheet()
        {
            // Reads the Value under the scored property named with the psk prefix and
            // PagesPerSheet, in the first matching option. A missing node or empty text leaves
            // null, and text such as "4" gives 4. Non-numeric text is logged at debug level and
            // also leaves null.
            _jobNUpAllDocumentsContiguouslySet.PagesPerSheet = null;

            StringBuilder sb_value_node = new StringBuilder();
            sb_value_node.Append(this.FEATURE_PATH);
            sb_value_node.Append("/");
            sb_value_node.Append(OPTION_TAG);
            sb_value_node.Append("/");
            sb_value_node.Append(SCORED_PROPERTY_TAG);
            sb_value_node.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, PAGES_PER_SHEET);
            sb_value_node.Append("/");
            sb_value_node.Append(VALUE_TAG);
            XmlNode node_value = _xmlDocPT.DocumentElement.SelectSingleNode(sb_value_node.ToString(), nm.namespace_manager);

            string value = "";
            if (node_value != null)
            {
                value = node_value.InnerText;
            }
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    _jobNUpAllDocumentsContiguouslySet.PagesPerSheet = int.Parse(value);
                }
                catch (FormatException e)
                {
                    Util.Logger.Debug(e.Message);
                }
            }
        }

        /// <summary>
        /// PresentationDirectionの設定を取得する
        /// </summary>
        private void SetPresentationDirection()
        {
            // Takes the first option of the nested PresentationDirection feature (psk prefix) and
            // maps its name attribute through GetEnumValue. The nullable cast requires the helper
            // to return null or a boxed PresentationDirection.
            _jobNUpAllDocumentsContiguouslySet.Direction = null;

            StringBuilder sb_option = new StringBuilder();
            sb_option.Append(this.FEATURE_PATH);
            sb_option.Append("/");
            sb_option.Append(FEATURE_TAG);
            sb_option.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, PRESENTATION_DIRECTION);
            sb_option.Append("/");
            sb_option.Append(OPTION_TAG);
            XmlNode node_option = _xmlDocPT.DocumentElement.SelectSingleNode(sb_option.ToString(), nm.namespace_manager);
            if (node_option != null)
            {
                string value = node_option.Attributes[NAME_ATTR].Value;
                _jobNUpAllDocumentsContiguouslySet.Direction = (PresentationDirection?)GetEnumValue(typeof(PresentationDirection), value);
            }
        }

        /// <summary>
        /// Borderの設定を取得する
        /// </summary>
        private void SetBorder()
        {
            // Same as the direction reader, but the nested Border feature is matched with the
            // ralvirix prefix.
            _jobNUpAllDocumentsContiguouslySet.Border = null;

            StringBuilder sb_option = new StringBuilder();
            sb_option.Append(this.FEATURE_PATH);
            sb_option.Append("/");
            sb_option.Append(FEATURE_TAG);
            sb_option.AppendFormat(NAME_ATTR_FORMAT, nm.ralvirix_prefix, BORDER);
            sb_option.Append("/");
            sb_option.Append(OPTION_TAG);
            XmlNode node_option = _xmlDocPT.DocumentElement.SelectSingleNode(sb_option.ToString(), nm.namespace_manager);
            if (node_option != null)
            {
                string value = node_option.Attributes[NAME_ATTR].Value;
                _jobNUpAllDocumentsContiguouslySet.Border = (Border?)GetEnumValue(typeof(Border), value);
            }
        }

        /// <summary>
        /// Frameの設定を取得する
        /// </summary>
        private void SetFrame()
        {
            // Same as SetBorder, for the ralvirix-prefixed Frame feature.
            _jobNUpAllDocumentsContiguouslySet.Frame = null;

            StringBuilder sb_option = new StringBuilder();
            sb_option.Append(this.FEATURE_PATH);
            sb_option.Append("/");
            sb_option.Append(FEATURE_TAG);
            sb_option.AppendFormat(NAME_ATTR_FORMAT, nm.ralvirix_prefix, FRAME);
            sb_option.Append("/");
            sb_option.Append(OPTION_TAG);
            XmlNode node_option = _xmlDocPT.DocumentElement.SelectSingleNode(sb_option.ToString(), nm.namespace_manager);
            if (node_option != null)
            {
                string value = node_option.Attributes[NAME_ATTR].Value;
                _jobNUpAllDocumentsContiguouslySet.Frame = (Frame?)GetEnumValue(typeof(Frame), value);
            }
        }

        /// <summary>
        /// NUpMixedDirectionLayoutの設定を取得する
        /// </summary>
        private void SetNUpMixedDirectionLayout()
        {
            // Same as SetBorder, for the ralvirix-prefixed NUpMixedDirectionLayout feature.
            _jobNUpAllDocumentsContiguouslySet.NUpMixedDirectionLayout = null;

            StringBuilder sb_option = new StringBuilder();
            sb_option.Append(this.FEATURE_PATH);
            sb_option.Append("/");
            sb_option.Append(FEATURE_TAG);
            sb_option.AppendFormat(NAME_ATTR_FORMAT, nm.ralvirix_prefix, NUP_MIXED_DIRECTION_LAYOUT);
            sb_option.Append("/");
            sb_option.Append(OPTION_TAG);
            XmlNode node_option = _xmlDocPT.DocumentElement.SelectSingleNode(sb_option.ToString(), nm.namespace_manager);
            if (node_option != null)
            {
                string value = node_option.Attributes[NAME_ATTR].Value;
                _jobNUpAllDocumentsContiguouslySet.NUpMixedDirectionLayout = (NUpMixedDirectionLayout?)GetEnumValue(typeof(NUpMixedDirectionLayout), value);
            }
        }

        /// <summary>
        /// XmlDocumentを更新する
        /// </summary>
        protected override void UpdateXmlDocument()
        {
            // The presence of an option element directly under the feature decides the path taken.
            // If it exists, the ticket is edited in place; otherwise a new feature may be built. A
            // null document goes to the else branch, which returns early.
            XmlNode configNode = _xmlDocPT == null ? null : _xmlDocPT.DocumentElement.SelectSingleNode(FEATURE_PATH + "/" + OPTION_TAG, nm.namespace_manager);
            if (configNode != null && configNode is XmlElement)
            {
                {
                    // IsEnabled returns true unconditionally, so this block runs whenever the
                    // option element exists.
                    if (IsEnabled())
                    {
                        // Option
                        StringBuilder sb_value = new StringBuilder();
                        sb_value.Append(this.FEATURE_PATH);
                        sb_value.Append("/");
                        sb_value.Append(OPTION_TAG);
                        sb_value.Append("/");
                        sb_value.Append(SCORED_PROPERTY_TAG);
                        sb_value.Append("/");
                        sb_value.Append(VALUE_TAG);
                        // This path has no scored-property name predicate, so it updates the first
                        // Value under any scored property of the first option. A null
                        // PagesPerSheet writes an empty string, because ToString on a null
                        // nullable returns an empty string.
                        XmlNode valueNode = _xmlDocPT.DocumentElement.SelectSingleNode(sb_value.ToString(), nm.namespace_manager);
                        if (valueNode != null && valueNode is XmlElement)
                        {
                            ((XmlElement)valueNode).InnerXml = _jobNUpAllDocumentsContiguouslySet.PagesPerSheet.ToString();
                        }

                        // PresentationDirection
                        string nameWithNamespace = string.Format(NAME_VALUE_FORMAT, this.PrefixOfPresentationDirection, _jobNUpAllDocumentsContiguouslySet.Direction.ToString());
                        // The name built just above combines the prefix from
                        // PrefixOfPresentationDirection with the enum name. For example,
                        // BottomLeft is written with the psk prefix and any other value with the
                        // ralvirix prefix. Only an existing direction option element is changed;
                        // none is created here.
                        StringBuilder sb_option = new StringBuilder();
                        sb_option.Append(this.FEATURE_PATH);
                        sb_option.Append("/");
                        sb_option.Append(FEATURE_TAG);
                        sb_option.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, PRESENTATION_DIRECTION);
                        sb_option.Append("/");
                        sb_option.Append(OPTION_TAG);
                        XmlNode optionNode = _xmlDocPT.DocumentElement.SelectSingleNode(sb_option.ToString(), nm.namespace_manager);
                        if (optionNode != null && optionNode is XmlElement)
                        {
                            ((XmlElement)optionNode).SetAttribute(NAME_ATTR, nameWithNamespace);
                        }

                        // Border
                        if (_jobNUpAllDocumentsContiguouslySet.Border != null && _jobNUpAllDocumentsContiguouslySet.Border != Border.Unknown)
                        {
                            // Border is written only when it is set and not Unknown; otherwise the
                            // ticket's existing Border option is left as it is. Only an existing
                            // Border option element is updated, and this branch never adds one.
                            nameWithNamespace = string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, _jobNUpAllDocumentsContiguouslySet.Border.ToString());
                            StringBuilder sb_feature = new StringBuilder();
                            sb_feature.Append(this.FEATURE_PATH);
                            sb_feature.Append("/");
                            sb_feature.Append(FEATURE_TAG);
                            sb_feature.AppendFormat(NAME_ATTR_FORMAT, nm.ralvirix_prefix, BORDER);
                            sb_feature.Append("/");
                            sb_feature.Append(OPTION_TAG);
                            XmlNode featureNode = _xmlDocPT.DocumentElement.SelectSingleNode(sb_feature.ToString(), nm.namespace_manager);
                             if (featureNode != null && featureNode is XmlElement)
                             {
                                 ((XmlElement)featureNode).SetAttribute(NAME_ATTR, nameWithNamespace);
                             }
                        }

                        // Frame
                        if (_jobNUpAllDocumentsContiguouslySet.Frame != null && _jobNUpAllDocumentsContiguouslySet.Frame != Frame.Unknown)
                        {
                            // Frame follows the same rule as Border: it is skipped when null or
                            // Unknown, and only an existing option element is updated.
                            nameWithNamespace = string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, _jobNUpAllDocumentsContiguouslySet.Frame.ToString());
                            StringBuilder sb_feature = new StringBuilder();
                            sb_feature.Append(this.FEATURE_PATH);
                            sb_feature.Append("/");
                            sb_feature.Append(FEATURE_TAG);
                            sb_feature.AppendFormat(NAME_ATTR_FORMAT, nm.ralvirix_prefix, FRAME);
                            sb_feature.Append("/");
                            sb_feature.Append(OPTION_TAG);
                            XmlNode featureNode = _xmlDocPT.DocumentElement.SelectSingleNode(sb_feature.ToString(), nm.namespace_manager);
                             if (featureNode != null && featureNode is XmlElement)
                             {
                                 ((XmlElement)featureNode).SetAttribute(NAME_ATTR, nameWithNamespace);
                             }
                        }
                             
                        // NUpMixedDirectionLayout
                        if (_jobNUpAllDocumentsContiguouslySet.NUpMixedDirectionLayout != null && _jobNUpAllDocumentsContiguouslySet.NUpMixedDirectionLayout != NUpMixedDirectionLayout.Unknown)
                        {
                            // NUpMixedDirectionLayout follows the same rule as Border: it is
                            // skipped when null or Unknown, and only an existing option element is
                            // updated.
                            nameWithNamespace = string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, _jobNUpAllDocumentsContiguouslySet.NUpMixedDirectionLayout.ToString());
                            StringBuilder sb_feature = new StringBuilder();
                            sb_feature.Append(this.FEATURE_PATH);
                            sb_feature.Append("/");
                            sb_feature.Append(FEATURE_TAG);
                            sb_feature.AppendFormat(NAME_ATTR_FORMAT, nm.ralvirix_prefix, NUP_MIXED_DIRECTION_LAYOUT);
                            sb_feature.Append("/");
                            sb_feature.Append(OPTION_TAG);
                            XmlNode featureNode = _xmlDocPT.DocumentElement.SelectSingleNode(sb_feature.ToString(), nm.namespace_manager);
                             if (featureNode != null && featureNode is XmlElement)
                             {
                                 ((XmlElement)featureNode).SetAttribute(NAME_ATTR, nameWithNamespace);
                             }
                        }
                    }
                }
            }
            else
            {
                // On the new-feature path, nothing is built when there is no document or when
                // IsChanged finds no set value, so a ticket without the feature stays as it is.
                if (_xmlDocPT == null || !IsChanged())
                {
                    return;
                }
                if (IsEnabled())
                {
                    // All elements are created in the Print Schema framework namespace. The root
                    // feature is named with the psk-prefixed KEYWORD.
                    XmlElement rootNode = _xmlDocPT.CreateElement(FEATURE_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                    rootNode.SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.psk_prefix, KEYWORD));
                    XmlElement optionNode = _xmlDocPT.CreateElement(OPTION_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                    XmlElement scoredPropertyNode = _xmlDocPT.CreateElement(SCORED_PROPERTY_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                    string nameWithNamespace = string.Format(NAME_VALUE_FORMAT, nm.psk_prefix, PAGES_PER_SHEET);
                    scoredPropertyNode.SetAttribute(NAME_ATTR, nameWithNamespace);
                    XmlElement valueNode = _xmlDocPT.CreateElement(VALUE_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                    // The Value element gets an xsi:type attribute of XSD_INTEGER_VALUE. Its
                    // content is PagesPerSheet as text, which is empty when PagesPerSheet is null.
                    valueNode.SetAttribute(TYPE_ATTR, "http://www.w3.org/2001/XMLSchema-instance", RalvirixFeaturePrintTicket.XSD_INTEGER_VALUE);
                    valueNode.InnerXml = _jobNUpAllDocumentsContiguouslySet.PagesPerSheet.ToString();
                    XmlElement feature_PresentationDirection = _xmlDocPT.CreateElement(FEATURE_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                    nameWithNamespace = string.Format(NAME_VALUE_FORMAT, nm.psk_prefix, PRESENTATION_DIRECTION);
                    feature_PresentationDirection.SetAttribute(NAME_ATTR, nameWithNamespace);
                    XmlElement optionNode_PresentationDirection = _xmlDocPT.CreateElement(OPTION_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                    // The direction name uses the same prefix rule as the in-place update path.
                    nameWithNamespace = string.Format(NAME_VALUE_FORMAT, this.PrefixOfPresentationDirection, _jobNUpAllDocumentsContiguouslySet.Direction.ToString());
                    optionNode_PresentationDirection.SetAttribute(NAME_ATTR, nameWithNamespace);

                    // Border
                    if (_jobNUpAllDocumentsContiguouslySet.Border != null && _jobNUpAllDocumentsContiguouslySet.Border != Border.Unknown)
                    {
                        XmlElement feature_Border = _xmlDocPT.CreateElement(FEATURE_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                        nameWithNamespace = string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, BORDER);
                        feature_Border.SetAttribute(NAME_ATTR, nameWithNamespace);
                        XmlElement optionNode_Border = _xmlDocPT.CreateElement(OPTION_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                        nameWithNamespace = string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, _jobNUpAllDocumentsContiguouslySet.Border.ToString());
                        optionNode_Border.SetAttribute(NAME_ATTR, nameWithNamespace);
                        feature_Border.AppendChild(optionNode_Border);
                        rootNode.AppendChild(feature_Border);
                    }

                    // Frame
                    if (_jobNUpAllDocumentsContiguouslySet.Frame != null && _jobNUpAllDocumentsContiguouslySet.Frame != Frame.Unknown)
                    {
                        XmlElement feature_Frame = _xmlDocPT.CreateElement(FEATURE_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                        nameWithNamespace = string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, FRAME);
                        feature_Frame.SetAttribute(NAME_ATTR, nameWithNamespace);
                        XmlElement optionNode_Frame = _xmlDocPT.CreateElement(OPTION_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                        nameWithNamespace = string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, _jobNUpAllDocumentsContiguouslySet.Frame.ToString());
                        optionNode_Frame.SetAttribute(NAME_ATTR, nameWithNamespace);
                        feature_Frame.AppendChild(optionNode_Frame);
                        rootNode.AppendChild(feature_Frame);
                    }

                    // NUpMixedDirectionLayout
                    if (_jobNUpAllDocumentsContiguouslySet.NUpMixedDirectionLayout != null && _jobNUpAllDocumentsContiguouslySet.NUpMixedDirectionLayout != NUpMixedDirectionLayout.Unknown)
                    {
                        // Builds the NUpMixedDirectionLayout feature and its option with
                        // ralvirix-prefixed names.
                        XmlElement feature_Frame = _xmlDocPT.CreateElement(FEATURE_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                        nameWithNamespace = string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, NUP_MIXED_DIRECTION_LAYOUT);
                        feature_Frame.SetAttribute(NAME_ATTR, nameWithNamespace);
                        XmlElement optionNode_Frame = _xmlDocPT.CreateElement(OPTION_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                        nameWithNamespace = string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, _jobNUpAllDocumentsContiguouslySet.NUpMixedDirectionLayout.ToString());
                        optionNode_Frame.SetAttribute(NAME_ATTR, nameWithNamespace);
                        feature_Frame.AppendChild(optionNode_Frame);
                        rootNode.AppendChild(feature_Frame);
                    }

                    // Assembly happens last, so the root's children are ordered Border, Frame and
                    // NUpMixedDirectionLayout (each when present), then the option holding
                    // PagesPerSheet, then the PresentationDirection feature. The finished feature
                    // becomes the last child of the ticket's root element.
                    feature_PresentationDirection.AppendChild(optionNode_PresentationDirection);
                    scoredPropertyNode.AppendChild(valueNode);
                    optionNode.AppendChild(scoredPropertyNode);
                    rootNode.AppendChild(optionNode);
                    rootNode.AppendChild(feature_PresentationDirection);
               		_xmlDocPT.DocumentElement.AppendChild(rootNode);
                }
            }
        }

        /// <summary>
        /// 設定が変更されているかどうかを調べる
        /// </summary>
        /// <returns>変更されている場合はtrue</returns>
        private bool IsChanged()
        {
            // Returns true when PagesPerSheet, Direction or Border is non-null. Frame and
            // NUpMixedDirectionLayout are not checked, so settings with only those two set build
            // no new feature.
            if ((_jobNUpAllDocumentsContiguouslySet.PagesPerSheet != null) ||
                (_jobNUpAllDocumentsContiguouslySet.Direction != null) ||
                (_jobNUpAllDocumentsContiguouslySet.Border != null))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true in every case, so both IsEnabled checks in UpdateXmlDocument always pass.
        /// </summary>
        private bool IsEnabled()
        {
            bool result = true;

            return result;
        }
        #endregion

        #region プロパティ
        /// <summary>
        /// PresentationDirectionのキーをPrefixShecmaに含まれるかで変更する
        /// </summary>
        private String PrefixOfPresentationDirection
        {
            // RightBottom, BottomRight, LeftBottom and BottomLeft take the psk prefix. Every other
            // value takes the ralvirix prefix, and so does a null Direction, because lifted
            // equality with null is false.
            get
            {
                if(_jobNUpAllDocumentsContiguouslySet.Direction == PresentationDirection.RightBottom ||
                _jobNUpAllDocumentsContiguouslySet.Direction == PresentationDirection.BottomRight ||
                _jobNUpAllDocumentsContiguouslySet.Direction == PresentationDirection.LeftBottom ||
                _jobNUpAllDocumentsContiguouslySet.Direction == PresentationDirection.BottomLeft)
                {
                    return nm.psk_prefix;
                }
                return nm.ralvirix_prefix;
            }
        }
        #endregion
    }
}

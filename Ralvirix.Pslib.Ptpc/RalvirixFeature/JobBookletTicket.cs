/*
 * Reads the booklet feature of a PrintTicket into a JobBookletSettings object and writes edited
 * settings back into the same document. After the base class loads the ticket stream, the
 * constructor builds FEATURE_PATH for the JobBooklet feature and fills the three settings from the
 * option names it finds. Page order and mixed direction layout sit as nested sub-features inside
 * the booklet feature, so every lookup for them starts from FEATURE_PATH. The overridden
 * UpdateXmlDocument takes one of two routes. If the booklet feature already exists, it rewrites
 * attributes in place. If it is missing, it builds the whole nested block from scratch.
 */
using System.Xml;
using System.IO;
using System.Text;
using System.Printing;

namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    /// <summary>
    /// Job Booklet Settings.
    /// </summary>
    public class JobBookletSettings
    {
        /// <summary> Booklet </summary>
        public JobBooklet? Booklet { get; set; }

        /// <summary> PageOrder </summary>
        public BookletPageOrder? PageOrder { get; set; }

        /// <summary> Mixed direction layout </summary>
        public BookletMixedDirectionLayout? MixedDirectionLayout { get; set; }
    }

    /// <summary>
    /// Booklet Options of RALVIRIX's feature PrintTicket/Capabilities information.
    /// </summary>
    internal class JobBookletTicket : RalvirixFeaturePrintTicket
    {

        #region Fields

        /// <summary>
        /// Local name of the booklet feature. The constructor joins it with the ralvirix_prefix to
        /// form FEATURE_PATH, and the build branch of UpdateXmlDocument uses it for the new
        /// feature's name attribute.
        /// </summary>
        private static string KEYWORD = "JobBooklet";

        /// <summary> BookletPageOrder </summary>
        private static string BOOKLET_PAGE_ORDER = "BookletPageOrder";

        /// <summary> BookletMixedDirectionLayout </summary>
        private static string BOOKLET_MIXED_DIRECITON_LAYOUT = "BookletMixedDirectionLayout";

        /// <summary> JobBooklet </summary> 
        internal JobBookletSettings JobBookletSet
        {
            get
            {
                return _jobBookletSet;
            }
            set
            {
                _jobBookletSet = value;
            }
        }
        /// <summary>
        /// Starts as an empty settings object, so the Set methods always have an object to write
        /// into. Assigning JobBookletSet swaps in a caller's object, and UpdateXmlDocument then
        /// reads from that object.
        /// </summary>
        private JobBookletSettings _jobBookletSet = new JobBookletSettings();

        #endregion Fields


        /// <summary>
        /// Initializes a new instance of the JobBookletTicket an object.
        /// </summary>
        /// <param name="pt_stream"></param>
        public JobBookletTicket(Stream pt_stream)
            : base(pt_stream)
        {
            // FEATURE_PATH must be assigned before the Set methods run, because each of them
            // builds its XPath from it.
            FEATURE_PATH = CreateFeaturePath(nm.ralvirix_prefix, KEYWORD);
            CreateFeatureNode();

            // When the base class produced no document, all three settings stay null. IsChanged
            // reads that as nothing to write.
            if (_xmlDocPT != null)
            {
                // The order of these three calls does not matter, because each one reads the
                // document on its own and writes only its own property.
                SetBooklet();
                SetPageOrder();
                SetMixedDirectionLayout();
            }
        }

        /// <summary>
        /// Sets booklet.
        /// </summary>
        private void SetBooklet()
        {
            // Cleared first, so a ticket without a booklet option leaves Booklet null rather than
            // a value from an earlier read.
            _jobBookletSet.Booklet = null;
            // FEATURE_PATH + "/" + OPTION_TAG selects only the Option that is a direct child of
            // the booklet feature, not the options of its nested sub-features.
            XmlNode featureBookletNode = _xmlDocPT.DocumentElement.SelectSingleNode(FEATURE_PATH + "/" + OPTION_TAG, nm.namespace_manager);
            if (featureBookletNode != null)
            {
                XmlElement optionElm = (XmlElement)featureBookletNode;
                string bookletName = optionElm.GetAttribute(NAME_ATTR);
                // Converting the option's name string to an enum value is left to GetEnumValue;
                // its result is cast to the nullable enum.
                _jobBookletSet.Booklet = (JobBooklet?)GetEnumValue(typeof(JobBooklet), bookletName);
            }
        }

        /// <summary>
        /// Sets page order.
        /// </summary>
        private void SetPageOrder()
        {
            // Reset to null, so a ticket lacking the page-order sub-feature yields no page order.
            _jobBookletSet.PageOrder = null;
            XmlElement optionElm = _xmlDocPT.DocumentElement;
            // The path goes from FEATURE_PATH to a Feature child picked by name through
            // NAME_ATTR_FORMAT, then to that child's Option element.
            XmlNode featureBookletNode = optionElm.SelectSingleNode(
                FEATURE_PATH
                + "/" + FEATURE_TAG
                + string.Format(NAME_ATTR_FORMAT, nm.ralvirix_prefix, BOOKLET_PAGE_ORDER)
                + "/" + OPTION_TAG
                , nm.namespace_manager);
            if (featureBookletNode != null)
            {
                string name = ((XmlElement)featureBookletNode).GetAttribute(NAME_ATTR);
                _jobBookletSet.PageOrder = (BookletPageOrder?)GetEnumValue(typeof(BookletPageOrder), name);
            }
        }

        /// <summary>
        /// Sets mixed direction layout.
        /// </summary>
        private void SetMixedDirectionLayout()
        {
            // Reset to null, like the other two Set methods, before the nested
            // mixed-direction-layout option is looked up.
            _jobBookletSet.MixedDirectionLayout = null;
            XmlElement optionElm = _xmlDocPT.DocumentElement;
            XmlNode featureBookletNode = optionElm.SelectSingleNode(
                FEATURE_PATH
                + "/" + FEATURE_TAG
                + string.Format(NAME_ATTR_FORMAT, nm.ralvirix_prefix, BOOKLET_MIXED_DIRECITON_LAYOUT)
                + "/" + OPTION_TAG
                , nm.namespace_manager);
            if (featureBookletNode != null)
            {
                string name = ((XmlElement)featureBookletNode).GetAttribute(NAME_ATTR);
                _jobBookletSet.MixedDirectionLayout = (BookletMixedDirectionLayout?)GetEnumValue(typeof(BookletMixedDirectionLayout), name);
            }
        }


        /// <summary>
        /// Update PrintTicket to set new PrintTicket.
        /// </summary>
        protected override void UpdateXmlDocument()
        {
            // This branch runs when the ticket already contains the booklet feature, so values go
            // into existing nodes. Nothing at all is written while Booklet is null, even if the
            // other two settings are set.
            if (_xmlDocPT != null && _xmlDocPT.DocumentElement.SelectSingleNode(FEATURE_PATH, nm.namespace_manager) != null)
            {
                if (_jobBookletSet.Booklet != null)
                {
                    XmlNode featureBookletNode = null;
                    XmlNode featureBookletPageOrderNode = null;
                    XmlNode featureBookletMixedLayoutNode = null;

                    featureBookletNode = _xmlDocPT.DocumentElement.SelectSingleNode(FEATURE_PATH + "/" + OPTION_TAG, nm.namespace_manager);
                    // The booklet option's name becomes prefix:value through NAME_VALUE_FORMAT.
                    // The sub-features are only touched when this top-level option was found.
                    if (featureBookletNode != null && (featureBookletNode as XmlElement) != null)
                    {
                        (featureBookletNode as XmlElement).SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, _jobBookletSet.Booklet.ToString()));
                        // The page-order option is only updated in place. If that sub-feature is
                        // absent from the ticket, the value is not written.
                        if (_jobBookletSet.PageOrder != null)
                        {
                            StringBuilder path = new StringBuilder();
                            path.Append(FEATURE_PATH);
                            path.Append("/");
                            path.Append(FEATURE_TAG);
                            path.AppendFormat(NAME_ATTR_FORMAT, nm.ralvirix_prefix, BOOKLET_PAGE_ORDER);
                            path.Append("/");
                            path.Append(OPTION_TAG);
                            featureBookletPageOrderNode = _xmlDocPT.DocumentElement.SelectSingleNode(path.ToString(), nm.namespace_manager);
                            if (featureBookletPageOrderNode != null && (featureBookletPageOrderNode as XmlElement) != null)
                            {
                                (featureBookletPageOrderNode as XmlElement).SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, _jobBookletSet.PageOrder.ToString()));
                            }
                        }

                        // Unlike page order, the mixed direction layout is created when its
                        // sub-feature does not exist yet.
                        if (_jobBookletSet.MixedDirectionLayout != null)
                        {
                            StringBuilder path = new StringBuilder();
                            path.Append(FEATURE_PATH);
                            path.Append("/");
                            path.Append(FEATURE_TAG);
                            path.AppendFormat(NAME_ATTR_FORMAT, nm.ralvirix_prefix, BOOKLET_MIXED_DIRECITON_LAYOUT);
                            path.Append("/");
                            path.Append(OPTION_TAG);
                            featureBookletMixedLayoutNode = _xmlDocPT.DocumentElement.SelectSingleNode(path.ToString(), nm.namespace_manager);
                            if (featureBookletMixedLayoutNode != null && (featureBookletMixedLayoutNode as XmlElement) != null)
                            {
                                (featureBookletMixedLayoutNode as XmlElement).SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, _jobBookletSet.MixedDirectionLayout.ToString()));
                            }
                            else
                            {
                                XmlElement featureBookletMixedLayoutElm = _xmlDocPT.CreateElement(
                                    FEATURE_TAG
                                    , "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                                featureBookletMixedLayoutElm.SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, BOOKLET_MIXED_DIRECITON_LAYOUT));

                                XmlElement optionMixedLayoutElm = _xmlDocPT.CreateElement(
                                    OPTION_TAG
                                    , "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                                optionMixedLayoutElm.SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, _jobBookletSet.MixedDirectionLayout.ToString()));

                                featureBookletMixedLayoutElm.AppendChild(optionMixedLayoutElm);

                                // The parent of the booklet Option node is the booklet Feature
                                // element, so the new sub-feature ends up nested beside the
                                // existing ones.
                                featureBookletNode.ParentNode.AppendChild(featureBookletMixedLayoutElm);
                            }
                        }
                    }
                }
            }
            else if (_xmlDocPT != null)
            {
                // This is the build branch for a ticket with no booklet feature. Returning when
                // all three settings are null leaves an untouched ticket as it was.
                if (IsChanged() == false)
                {
                    return;
                }

                // Only a non-null Booklet causes the block to be built; a page order or layout set
                // without a booklet is dropped.
                if (_jobBookletSet.Booklet != null)
                {
                    //feature
                    XmlElement featureBookletElm = _xmlDocPT.CreateElement(
                        FEATURE_TAG
                        , "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                    featureBookletElm.SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, KEYWORD));
                    //option
                    XmlElement optionBookletElm = _xmlDocPT.CreateElement(
                        OPTION_TAG
                        , "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                    optionBookletElm.SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, _jobBookletSet.Booklet.ToString()));


                    //feature
                    XmlElement featureBookletPageOrderElm = _xmlDocPT.CreateElement(
                        FEATURE_TAG
                        , "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                    featureBookletPageOrderElm.SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, BOOKLET_PAGE_ORDER));
                    //option
                    XmlElement optionBookletPageOrderElm = _xmlDocPT.CreateElement(
                        OPTION_TAG
                        , "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                    optionBookletPageOrderElm.SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, _jobBookletSet.PageOrder.ToString()));


                    //feature
                    XmlElement featureBookletMixedLayoutElm = _xmlDocPT.CreateElement(
                        FEATURE_TAG
                        , "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                    featureBookletMixedLayoutElm.SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, BOOKLET_MIXED_DIRECITON_LAYOUT));
                    //option
                    XmlElement optionBookletMixedLayoutElm = _xmlDocPT.CreateElement(
                        OPTION_TAG
                        , "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                    optionBookletMixedLayoutElm.SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, _jobBookletSet.MixedDirectionLayout.ToString()));

                    // Each sub-feature first receives its own option. Then both sub-features are
                    // added to the booklet feature ahead of its Option, and the finished feature
                    // is appended as the last child of the PrintTicket root.
                    featureBookletPageOrderElm.AppendChild(optionBookletPageOrderElm);
                    featureBookletMixedLayoutElm.AppendChild(optionBookletMixedLayoutElm);
                    featureBookletElm.AppendChild(featureBookletPageOrderElm);
                    featureBookletElm.AppendChild(featureBookletMixedLayoutElm);
                    featureBookletElm.AppendChild(optionBookletElm);
                    _xmlDocPT.DocumentElement.AppendChild(featureBookletElm);
                }
            }
        }


        /// <summary>
        /// Determines whether the print ticket has data.
        /// </summary>
        /// <returns></returns>
        private bool IsChanged()
        {
            // True when any one of the three settings is set. UpdateXmlDocument uses it only in
            // the build branch.
            if (_jobBookletSet.Booklet != null
                || _jobBookletSet.PageOrder != null
                || _jobBookletSet.MixedDirectionLayout != null)
            {
                return true;
            }
            return false;
        }
    }
}

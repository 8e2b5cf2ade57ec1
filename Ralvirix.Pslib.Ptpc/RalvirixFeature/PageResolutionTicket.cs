/*
 * Maps the psk PageResolution feature of a print ticket to a PageResolutionSettings object and
 * writes it back. The constructor sets FEATURE_PATH and calls CreateFeatureNode. When a ticket
 * document exists, it reads the option name and then the ResolutionX and ResolutionY values; that
 * order matters, because the X and Y paths embed the resolution name. UpdateXmlDocument later
 * updates the existing option in place or, when the feature is absent and something is set,
 * appends a new Feature/Option subtree. The option name uses the Ralvirix prefix, while the
 * feature and its scored properties use psk.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using Ralvirix.Pslib.Util;
using System.Text;

namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    internal class PageResolutionTicket : RalvirixFeaturePrintTicket
    {
        /// <summary>
        /// Joined with the psk prefix, unlike the Ralvirix-prefixed option names.
        /// </summary>
        static private string KEYWORD = "PageResolution";
        static private string RESOLUTION_X = "ResolutionX";
        static private string RESOLUTION_Y = "ResolutionY";

        /// <summary>
        /// Created with the ticket, so PageResolutionSet is non-null unless a caller assigns null;
        /// its fields stay null until they are read or set.
        /// </summary>
        private PageResolutionSettings _pageResolutionSet = new PageResolutionSettings();
        internal PageResolutionSettings PageResolutionSet
        {
            get { return _pageResolutionSet; }
            set { _pageResolutionSet = value; }
        }

        public PageResolutionTicket(Stream pt_stream)
          : base(pt_stream)
        {
            FEATURE_PATH = CreateFeaturePath(nm.psk_prefix, KEYWORD);

            CreateFeatureNode();
            // With no ticket document there is nothing to read, and the settings keep their null
            // fields.
            if (_xmlDocPT == null)
            {
                return;
            }

            SetPageResolution();

            SetResolutionX();

            SetResolutionY();
        }

        /// <summary>
        /// Resets Resolution to null, then reads the first Option under FEATURE_PATH and maps its
        /// name attribute to the enum; an unknown name leaves it null.
        /// </summary>
        private void SetPageResolution()
        {
            _pageResolutionSet.Resolution = null;

            StringBuilder sb = new StringBuilder();
            sb.Append(FEATURE_PATH);
            sb.Append("/");
            sb.Append(OPTION_TAG);
            XmlNode option = _xmlDocPT.DocumentElement.SelectSingleNode(
                 sb.ToString(), nm.namespace_manager);
            if (option != null)
            {
                string optionName = ((XmlElement)option).GetAttribute(NAME_ATTR);

                _pageResolutionSet.Resolution = (PageResolution?)GetEnumValue(typeof(PageResolution), optionName);
            }
        }

        private void SetResolutionX()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(FEATURE_PATH);
            sb.Append("/");
            sb.Append(OPTION_TAG);
            // The option filter is built from the Ralvirix prefix and the Resolution just read, so
            // X is found only under the option named by that enum value.
            sb.AppendFormat(NAME_ATTR_FORMAT, nm.ralvirix_prefix, PageResolutionSet.Resolution.ToString());
            sb.Append("/");
            sb.Append(SCORED_PROPERTY_TAG);
            sb.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, RESOLUTION_X);
            sb.Append("/");
            sb.Append(VALUE_TAG);
            XmlNode resolutionX = _xmlDocPT.DocumentElement.SelectSingleNode(
                sb.ToString(), nm.namespace_manager);
            // A missing value node leaves ResolutionX as it was.
            if (resolutionX == null)
            {
                return;
            }
            string resolutionXValue = resolutionX.InnerText;
            if (String.IsNullOrEmpty(resolutionXValue) == false)
            {
                // Only a FormatException is caught; it is logged and ResolutionX keeps its
                // previous value.
                try
                {
                    _pageResolutionSet.ResolutionX = Int32.Parse(resolutionXValue);
                }
                catch (FormatException fe)
                {
                    Logger.Debug(fe.Message);
                }
            }
        }

        /// <summary>
        /// Mirror of SetResolutionX for ResolutionY, with the same path shape and the same handling
        /// of a missing node or a parse failure.
        /// </summary>
        private void SetResolutionY()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(FEATURE_PATH);
            sb.Append("/");
            sb.Append(OPTION_TAG);
            sb.AppendFormat(NAME_ATTR_FORMAT, nm.ralvirix_prefix, PageResolutionSet.Resolution.ToString());
            sb.Append("/");
            sb.Append(SCORED_PROPERTY_TAG);
            sb.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, RESOLUTION_Y);
            sb.Append("/");
            sb.Append(VALUE_TAG);
            XmlNode resolutionY = _xmlDocPT.DocumentElement.SelectSingleNode(
                sb.ToString(), nm.namespace_manager);
            if (resolutionY == null)
            {
                return;
            }
            string resolutionYValue = resolutionY.InnerText;
            if (String.IsNullOrEmpty(resolutionYValue) == false)
            {
                try
                {
                    _pageResolutionSet.ResolutionY = Int32.Parse(resolutionYValue);
                }
                catch (FormatException fe)
                {
                    Logger.Debug(fe.Message);
                }
            }
        }

        /// <summary>
        /// Writes PageResolutionSet into the ticket. If FEATURE_PATH exists and Resolution is set,
        /// the option is renamed and its X and Y values are updated or created; an existing feature
        /// with no Resolution is left alone. If the feature is absent, a new subtree is built only
        /// when IsChanged reports a set field and Resolution is non-null.
        /// </summary>
        protected override void UpdateXmlDocument()
        {
            if (_xmlDocPT == null)
            {
                return;
            }
            // This branch is chosen by the presence of the feature element, not the option; a
            // feature without an option gets no changes.
            if (_xmlDocPT.DocumentElement.SelectSingleNode(FEATURE_PATH, nm.namespace_manager) != null)
            {
                //update exists node
                #region update option node
                if (_pageResolutionSet.Resolution != null)
                {
                    XmlNode option = _xmlDocPT.DocumentElement.SelectSingleNode(
                        FEATURE_PATH + "/" + OPTION_TAG, nm.namespace_manager);
                    if (option != null)
                    {
                        if ((option as XmlElement) != null)
                        {
                            ((XmlElement)option).SetAttribute
                                (NAME_ATTR, String.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, _pageResolutionSet.Resolution.ToString()));

                            #region update ResolutionX

                            // The rename happens first, so this path, filtered on the new name,
                            // still reaches the same option.
                            StringBuilder sb = new StringBuilder();
                            sb.Append(FEATURE_PATH);
                            sb.Append("/");
                            sb.Append(OPTION_TAG);
                            sb.AppendFormat(NAME_ATTR_FORMAT, nm.ralvirix_prefix, _pageResolutionSet.Resolution.ToString());
                            sb.Append("/");
                            sb.Append(SCORED_PROPERTY_TAG);
                            sb.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, RESOLUTION_X);
                            sb.Append("/");
                            sb.Append(VALUE_TAG);
                            XmlNode resolutionXValue = _xmlDocPT.DocumentElement.SelectSingleNode( 
                                sb.ToString(), nm.namespace_manager);
                            // Here the path ends at the Value element, so an existing value has
                            // its text replaced directly.
                            if (resolutionXValue != null && 
                                (resolutionXValue as XmlElement) != null)
                            {
                                resolutionXValue.InnerText = _pageResolutionSet.ResolutionX.ToString();
                            }
                            else
                            {
                                // Otherwise a new psk ResolutionX scored property with an
                                // integer-typed Value is appended to the option.
                                XmlElement scoredPropertyNode = _xmlDocPT.CreateElement(SCORED_PROPERTY_TAG,
                                    "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                                scoredPropertyNode.SetAttribute(NAME_ATTR, String.Format(NAME_VALUE_FORMAT, nm.psk_prefix, RESOLUTION_X));

                                XmlElement valueElement = _xmlDocPT.CreateElement(VALUE_TAG,
                                    "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                                valueElement.SetAttribute(TYPE_ATTR, "http://www.w3.org/2001/XMLSchema-instance", XSD_INTEGER_VALUE);
                                valueElement.InnerText = _pageResolutionSet.ResolutionX.ToString();

                                scoredPropertyNode.AppendChild(valueElement);

                                option.AppendChild(scoredPropertyNode);
                            }

                            #endregion
                            #region update ResolutionY

                            // ResolutionY follows the same update-or-append steps as ResolutionX.
                            sb = new StringBuilder();
                            sb.Append(FEATURE_PATH);
                            sb.Append("/");
                            sb.Append(OPTION_TAG);
                            sb.AppendFormat(NAME_ATTR_FORMAT, nm.ralvirix_prefix, _pageResolutionSet.Resolution.ToString());
                            sb.Append("/");
                            sb.Append(SCORED_PROPERTY_TAG);
                            sb.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, RESOLUTION_Y);
                            sb.Append("/");
                            sb.Append(VALUE_TAG);
                            XmlNode resolutionYValue = _xmlDocPT.DocumentElement.SelectSingleNode(
                                sb.ToString(), nm.namespace_manager);
                            if (resolutionYValue != null && 
                                (resolutionYValue as XmlElement) != null)
                            {
                                ((XmlElement)resolutionYValue).InnerText = _pageResolutionSet.ResolutionY.ToString();
                            }
                            else
                            {
                                XmlElement scoredPropertyNode = _xmlDocPT.CreateElement(SCORED_PROPERTY_TAG,
                                    "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                                scoredPropertyNode.SetAttribute(NAME_ATTR, String.Format(NAME_VALUE_FORMAT, nm.psk_prefix, RESOLUTION_Y));

                                XmlElement valueElement = _xmlDocPT.CreateElement(VALUE_TAG,
                                    "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                                valueElement.SetAttribute(TYPE_ATTR, "http://www.w3.org/2001/XMLSchema-instance", XSD_INTEGER_VALUE);
                                valueElement.InnerText = _pageResolutionSet.ResolutionY.ToString();

                                scoredPropertyNode.AppendChild(valueElement);

                                option.AppendChild(scoredPropertyNode);

                            }

                            #endregion
                        }
                    }
                #endregion
                }
            }
            else
            {
                // An absent feature with every setting null means nothing is set, so no element is
                // added.
                if (IsChanged() == false)
                {
                    return;
                }

                // create new
                if (_pageResolutionSet.Resolution != null)
                {
                    XmlElement feature = _xmlDocPT.CreateElement(FEATURE_TAG,
                        "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                    feature.SetAttribute(NAME_ATTR, String.Format(NAME_VALUE_FORMAT, nm.psk_prefix, KEYWORD));

                    XmlElement option = _xmlDocPT.CreateElement(OPTION_TAG,
                        "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                    option.SetAttribute(NAME_ATTR, String.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, _pageResolutionSet.Resolution.ToString()));


                    // Both scored properties are always written in this branch, X before Y, each
                    // holding the text of its nullable value.
                    XmlElement resolutionXProperty = _xmlDocPT.CreateElement(SCORED_PROPERTY_TAG,
                        "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                    resolutionXProperty.SetAttribute(NAME_ATTR, String.Format(NAME_VALUE_FORMAT, nm.psk_prefix, RESOLUTION_X));

                    XmlElement resolutionXValueElement = _xmlDocPT.CreateElement(VALUE_TAG,
                        "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                    resolutionXValueElement.SetAttribute(TYPE_ATTR, "http://www.w3.org/2001/XMLSchema-instance", XSD_INTEGER_VALUE);
                    resolutionXValueElement.InnerText = _pageResolutionSet.ResolutionX.ToString();

                    resolutionXProperty.AppendChild(resolutionXValueElement);


                    XmlElement resolutionYProperty = _xmlDocPT.CreateElement(SCORED_PROPERTY_TAG,
                        "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                    resolutionYProperty.SetAttribute(NAME_ATTR, String.Format(NAME_VALUE_FORMAT, nm.psk_prefix, RESOLUTION_Y));

                    XmlElement resolutionYValueElement = _xmlDocPT.CreateElement(VALUE_TAG,
                        "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                    resolutionYValueElement.SetAttribute(TYPE_ATTR, "http://www.w3.org/2001/XMLSchema-instance", XSD_INTEGER_VALUE);
                    resolutionYValueElement.InnerText = _pageResolutionSet.ResolutionY.ToString();

                    resolutionYProperty.AppendChild(resolutionYValueElement);

                    option.AppendChild(resolutionXProperty);
                    option.AppendChild(resolutionYProperty);

                    feature.AppendChild(option);

                    // Appended as the last child of the document element.
                    _xmlDocPT.DocumentElement.AppendChild(feature);
                }
            }
        }

        /// <summary>
        /// True when any of Resolution, ResolutionX or ResolutionY is non-null; for example,
        /// Resolution null with ResolutionX 600 gives true.
        /// </summary>
        private Boolean IsChanged()
        {
            if (_pageResolutionSet.Resolution != null ||
                _pageResolutionSet.ResolutionX != null ||
                _pageResolutionSet.ResolutionY != null)
            {
                return true;
            }
            return false;
        }
    }
}

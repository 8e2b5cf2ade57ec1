/*
 * Reads the page scaling feature of a print ticket XML stream into a PageScalingSettings object,
 * and writes those settings back into the same document. The constructor finds the feature node,
 * reads the selected option name, and then reads the integer scale values that sit under that
 * option. UpdateXmlDocument has two cases. If the option exists, it renames it and updates or adds
 * its scored property values in place. If the feature is absent and something has been set, it
 * builds a new Feature/Option subtree and appends it to the root. Scale values that are missing
 * when writing are logged and set to 100 first.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Printing;
using Ralvirix.Pslib.Util;

namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    /// <summary>
    /// Reading happens once, in the constructor. Writing happens only when the base class calls
    /// UpdateXmlDocument, so changes to PageScalingSet reach the XML only at that point.
    /// </summary>
    class PageScalingTicket : RalvirixFeaturePrintTicket
    {
        /// <summary>
        /// Local name of the feature. It is qualified with the psk prefix both in the XPath used
        /// for lookups and in the name attribute written for a new feature.
        /// </summary>
        static string KEYWORD = "PageScaling";
        /// <summary>
        /// Scored property read and written only when the option is CustomSquare. The two names
        /// below are used only for the Custom option.
        /// </summary>
        static string SCALE = "Scale";
        static string SCALE_WIDTH = "ScaleWidth";
        static string SCALE_HEIGHT = "ScaleHeight";

        /// <summary>
        /// Every member of the settings is nullable, and null means "not present in the ticket".
        /// IsChanged depends on this: a ticket with no page scaling data leaves all four values
        /// null.
        /// </summary>
        PageScalingSettings _pageScalingSet = new PageScalingSettings();
        internal PageScalingSettings PageScalingSet
        {
            get { return _pageScalingSet; }
            set { _pageScalingSet = value; }
        }

        /// <summary>
        /// FEATURE_PATH must be set before CreateFeatureNode and the readers run, because they all
        /// build XPath strings from it. SetPageScaling has to run first: the three scale readers
        /// check the Scaling it stores and do nothing unless it is CustomSquare or Custom.
        /// </summary>
        public PageScalingTicket(Stream pt_stream)
            : base(pt_stream)
        {
            FEATURE_PATH = CreateFeaturePath(nm.psk_prefix, KEYWORD);

            CreateFeatureNode();

            // If the base class could not load a document, the settings keep their defaults, so
            // all values stay null.
            if (_xmlDocPT == null)
                return;

            SetPageScaling();
            SetScale();
            SetScaleWidth();
            SetScaleHeight();
        }

        void SetPageScaling()
        {
            // Cleared first, so that a ticket without an option element leaves Scaling null.
            _pageScalingSet.Scaling = null;

            // No name predicate is used here, so the first option under the feature is taken,
            // whatever its name.
            XmlNode node = _xmlDocPT.DocumentElement.SelectSingleNode(FEATURE_PATH + "/" + OPTION_TAG, nm.namespace_manager);
            if (node != null)
            {
                // The option's full name attribute text is passed to GetEnumValue. The cast to
                // PageScaling? stores the result in the nullable Scaling.
                string str = (node as XmlElement).GetAttribute(NAME_ATTR);
                _pageScalingSet.Scaling = (PageScaling?)GetEnumValue(typeof(PageScaling), str);
            }
        }

        void SetScale()
        {
            // Only the CustomSquare option carries a single Scale value.
            if (PageScaling.CustomSquare == _pageScalingSet.Scaling)
            {
                // Builds a path of the form feature path / option named CustomSquare / scored
                // property named Scale / value element. Each name is qualified with the psk prefix
                // through NAME_ATTR_FORMAT.
                StringBuilder builder = new StringBuilder();
                builder.Append(FEATURE_PATH);
                builder.Append("/");
                builder.Append(OPTION_TAG);
                builder.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, PageScaling.CustomSquare.ToString());
                builder.Append("/");
                builder.Append(SCORED_PROPERTY_TAG);
                builder.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, SCALE);
                builder.Append("/");
                builder.Append(VALUE_TAG);

                XmlNode node = _xmlDocPT.DocumentElement.SelectSingleNode(builder.ToString(), nm.namespace_manager);
                // A missing value element or empty text leaves Scale unchanged, which is null
                // after construction.
                string value = (node != null) ? node.InnerText : null;
                if (!string.IsNullOrEmpty(value))
                {
                    try
                    {
                        // Non-numeric text such as "abc" throws FormatException, which is logged,
                        // and Scale stays null. Text too large for an int throws OverflowException
                        // instead, which this catch does not handle.
                        _pageScalingSet.Scale = int.Parse(value);
                    }
                    catch (FormatException e)
                    {
                        Logger.Debug(e.Message);
                    }
                }
            }
        }

        void SetScaleWidth()
        {
            // Width and height are read only for the Custom option. They use the same path shape
            // as Scale, with the option and scored property names changed.
            if (PageScaling.Custom == _pageScalingSet.Scaling)
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(FEATURE_PATH);
                builder.Append("/");
                builder.Append(OPTION_TAG);
                builder.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, PageScaling.Custom.ToString());
                builder.Append("/");
                builder.Append(SCORED_PROPERTY_TAG);
                builder.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, SCALE_WIDTH);
                builder.Append("/");
                builder.Append(VALUE_TAG);

                XmlNode node = _xmlDocPT.DocumentElement.SelectSingleNode(builder.ToString(), nm.namespace_manager);
                string value = (node != null) ? node.InnerText : null;
                // An empty or missing value leaves ScaleWidth null. UpdateXmlDocument later writes
                // 100 in its place.
                if (!string.IsNullOrEmpty(value))
                {
                    try
                    {
                        _pageScalingSet.ScaleWidth = int.Parse(value);
                    }
                    catch (FormatException e)
                    {
                        Logger.Debug(e.Message);
                    }
                }
            }
        }

        void SetScaleHeight()
        {
            // Reads ScaleHeight from the Custom option independently of width, so either one can
            // be found while the other stays null.
            if (PageScaling.Custom == _pageScalingSet.Scaling)
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(FEATURE_PATH);
                builder.Append("/");
                builder.Append(OPTION_TAG);
                builder.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, PageScaling.Custom.ToString());
                builder.Append("/");
                builder.Append(SCORED_PROPERTY_TAG);
                builder.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, SCALE_HEIGHT);
                builder.Append("/");
                builder.Append(VALUE_TAG);

                XmlNode node = _xmlDocPT.DocumentElement.SelectSingleNode(builder.ToString(), nm.namespace_manager);
                string value = (node != null) ? node.InnerText : null;
                if (!string.IsNullOrEmpty(value))
                {
                    try
                    {
                        _pageScalingSet.ScaleHeight = int.Parse(value);
                    }
                    catch (FormatException e)
                    {
                        Logger.Debug(e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// First case: update an existing option in place. Second case: create the whole feature
        /// when it is absent. Both cases test _xmlDocPT for null on their own.
        /// </summary>
        protected override void UpdateXmlDocument()
        {
            if (_xmlDocPT != null)
            {
                // With no Scaling there is no option name to write, so the existing XML is left as
                // it is.
                if (null != _pageScalingSet.Scaling)
                {
                    // This is the same unfiltered lookup as in SetPageScaling, so it gets the
                    // first option. Its name is then overwritten with the prefix chosen by
                    // PrefixOfPageScaling plus the enum name.
                    XmlNode node = _xmlDocPT.DocumentElement.SelectSingleNode(FEATURE_PATH + "/" + OPTION_TAG, nm.namespace_manager);
                    if (node != null && node is XmlElement)
                    {
                        (node as XmlElement).SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, PrefixOfPageScaling, _pageScalingSet.Scaling.ToString()));

                        // The rename above gives CustomSquare the psk prefix. That matches the
                        // psk-qualified option name used in the value lookup below, so the renamed
                        // option is the one found.
                        if (PageScaling.CustomSquare == _pageScalingSet.Scaling)
                        {
                            // Defaulting writes 100 back into the settings object, not just into
                            // the XML, so later reads of PageScalingSet see 100.
                            if (null == _pageScalingSet.Scale)
                            {
                                Logger.Error("Scale is not set.");
                                _pageScalingSet.Scale = 100;
                            }

                            StringBuilder builder = new StringBuilder();
                            builder.Append(FEATURE_PATH);
                            builder.Append("/");
                            builder.Append(OPTION_TAG);
                            builder.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, PageScaling.CustomSquare.ToString());
                            builder.Append("/");
                            builder.Append(SCORED_PROPERTY_TAG);
                            builder.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, SCALE);
                            builder.Append("/");
                            builder.Append(VALUE_TAG);
                            XmlNode valueNode = _xmlDocPT.DocumentElement.SelectSingleNode(builder.ToString(), nm.namespace_manager);
                            // If the value element exists, only its text is replaced. Otherwise a
                            // new ScoredProperty with a Value child is built and appended to the
                            // option found above.
                            if (valueNode != null && valueNode is XmlElement)
                            {
                                valueNode.InnerText = _pageScalingSet.Scale.ToString();
                            }
                            else
                            {
                                // Elements are created in the print schema framework namespace.
                                // The Value element gets an xsi type attribute marking it as an
                                // integer.
                                XmlElement scoredProp = _xmlDocPT.CreateElement(SCORED_PROPERTY_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                                scoredProp.SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.psk_prefix, SCALE));
                                XmlElement value = _xmlDocPT.CreateElement(VALUE_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                                value.SetAttribute(TYPE_ATTR, "http://www.w3.org/2001/XMLSchema-instance", XSD_INTEGER_VALUE);
                                value.InnerText = _pageScalingSet.Scale.ToString();
                                scoredProp.AppendChild(value);
                                node.AppendChild(scoredProp);
                            }
                        }

                        // Width and height are each defaulted separately, so a ticket with only
                        // ScaleWidth set gets ScaleHeight 100 and keeps its width.
                        if (PageScaling.Custom == _pageScalingSet.Scaling)
                        {
                            if (null == _pageScalingSet.ScaleWidth)
                            {
                                Logger.Error("ScaleWidth is not set.");
                                _pageScalingSet.ScaleWidth = 100;
                            }

                            if (null == _pageScalingSet.ScaleHeight)
                            {
                                Logger.Error("ScaleHeight is not set.");
                                _pageScalingSet.ScaleHeight = 100;
                            }

                            StringBuilder builder = new StringBuilder();
                            builder.Append(FEATURE_PATH);
                            builder.Append("/");
                            builder.Append(OPTION_TAG);
                            builder.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, PageScaling.Custom.ToString());
                            builder.Append("/");
                            builder.Append(SCORED_PROPERTY_TAG);
                            builder.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, SCALE_WIDTH);
                            builder.Append("/");
                            builder.Append(VALUE_TAG);
                            XmlNode valueNode = _xmlDocPT.DocumentElement.SelectSingleNode(builder.ToString(), nm.namespace_manager);
                            if (valueNode != null && valueNode is XmlElement)
                            {
                                valueNode.InnerText = _pageScalingSet.ScaleWidth.ToString();
                            }
                            else
                            {
                                XmlElement scoredProp = _xmlDocPT.CreateElement(SCORED_PROPERTY_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                                scoredProp.SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.psk_prefix, SCALE_WIDTH));
                                XmlElement value = _xmlDocPT.CreateElement(VALUE_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                                value.SetAttribute(TYPE_ATTR, "http://www.w3.org/2001/XMLSchema-instance", XSD_INTEGER_VALUE);
                                value.InnerText = _pageScalingSet.ScaleWidth.ToString();
                                scoredProp.AppendChild(value);
                                node.AppendChild(scoredProp);
                            }

                            // A new builder is needed because the width path is still in the old
                            // one. Only the last scored property name differs.
                            builder = new StringBuilder();
                            builder.Append(FEATURE_PATH);
                            builder.Append("/");
                            builder.Append(OPTION_TAG);
                            builder.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, PageScaling.Custom.ToString());
                            builder.Append("/");
                            builder.Append(SCORED_PROPERTY_TAG);
                            builder.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, SCALE_HEIGHT);
                            builder.Append("/");
                            builder.Append(VALUE_TAG);
                            valueNode = _xmlDocPT.DocumentElement.SelectSingleNode(builder.ToString(), nm.namespace_manager);
                            // If no height value element is found, a new ScoredProperty is
                            // appended to the same option after any width property added above.
                            if (valueNode != null && valueNode is XmlElement)
                            {
                                (valueNode as XmlElement).InnerText = _pageScalingSet.ScaleHeight.ToString();
                            }
                            else
                            {
                                XmlElement scoredProp = _xmlDocPT.CreateElement(SCORED_PROPERTY_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                                scoredProp.SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.psk_prefix, SCALE_HEIGHT));
                                XmlElement value = _xmlDocPT.CreateElement(VALUE_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                                value.SetAttribute(TYPE_ATTR, "http://www.w3.org/2001/XMLSchema-instance", XSD_INTEGER_VALUE);
                                value.InnerText = _pageScalingSet.ScaleHeight.ToString();
                                scoredProp.AppendChild(value);
                                node.AppendChild(scoredProp);
                            }
                        }
                    }
                }
            }
            // Runs when GetFeatureNode finds no feature node and at least one setting is non-null.
            // If only scale values are set and Scaling is null, IsChanged is true but the check
            // below still writes nothing.
            if (_xmlDocPT != null && GetFeatureNode(_xmlDocPT) == null && IsChanged())
            {
                if (null != _pageScalingSet.Scaling)
                {
                    // Builds a Feature named with the psk prefix and PageScaling, holding one
                    // Option named after the current Scaling value.
                    XmlElement feature = _xmlDocPT.CreateElement(FEATURE_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                    feature.SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.psk_prefix, KEYWORD));
                    XmlElement option = _xmlDocPT.CreateElement(OPTION_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                    option.SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, PrefixOfPageScaling, _pageScalingSet.Scaling.ToString()));

                    if (PageScaling.CustomSquare == _pageScalingSet.Scaling)
                    {
                        // The same default as in the update case. For example, choosing
                        // CustomSquare without a Scale writes a Scale value of 100.
                        if (null == _pageScalingSet.Scale)
                        {
                            Logger.Error("Scale is not set.");
                            _pageScalingSet.Scale = 100;
                        }

                        XmlElement scoredProp = _xmlDocPT.CreateElement(SCORED_PROPERTY_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                        scoredProp.SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.psk_prefix, SCALE));
                        XmlElement value = _xmlDocPT.CreateElement(VALUE_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                        value.SetAttribute(TYPE_ATTR, "http://www.w3.org/2001/XMLSchema-instance", XSD_INTEGER_VALUE);
                        value.InnerText = _pageScalingSet.Scale.ToString();
                        scoredProp.AppendChild(value);
                        option.AppendChild(scoredProp);
                    }

                    // For Custom, both properties are built in full before being attached. Width
                    // is appended before height.
                    if (PageScaling.Custom == _pageScalingSet.Scaling)
                    {
                        if (null == _pageScalingSet.ScaleWidth)
                        {
                            Logger.Error("ScaleWidth is not set.");
                            _pageScalingSet.ScaleWidth = 100;
                        }

                        if (null == _pageScalingSet.ScaleHeight)
                        {
                            Logger.Error("ScaleHeight is not set.");
                            _pageScalingSet.ScaleHeight = 100;
                        }

                        // Each scored property gets its own Value element typed as an integer.
                        XmlElement scoredProp = _xmlDocPT.CreateElement(SCORED_PROPERTY_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                        scoredProp.SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.psk_prefix, SCALE_WIDTH));
                        XmlElement value = _xmlDocPT.CreateElement(VALUE_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                        value.SetAttribute(TYPE_ATTR, "http://www.w3.org/2001/XMLSchema-instance", XSD_INTEGER_VALUE);
                        value.InnerText = _pageScalingSet.ScaleWidth.ToString();

                        XmlElement scoredProp2 = _xmlDocPT.CreateElement(SCORED_PROPERTY_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                        scoredProp2.SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.psk_prefix, SCALE_HEIGHT));
                        XmlElement value2 = _xmlDocPT.CreateElement(VALUE_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
                        value2.SetAttribute(TYPE_ATTR, "http://www.w3.org/2001/XMLSchema-instance", XSD_INTEGER_VALUE);
                        value2.InnerText = _pageScalingSet.ScaleHeight.ToString();

                        scoredProp.AppendChild(value);
                        scoredProp2.AppendChild(value2);
                        option.AppendChild(scoredProp);
                        option.AppendChild(scoredProp2);
                    }

                    // The finished feature is appended as the last child of the document root.
                    feature.AppendChild(option);
                    _xmlDocPT.DocumentElement.AppendChild(feature);
                }
            }
        }

        /// <summary>
        /// None, CustomSquare and Custom get the psk prefix. Any other value, and also null, falls
        /// to the ralvirix prefix. Both writing paths read this only after checking that Scaling is
        /// not null.
        /// </summary>
        string PrefixOfPageScaling
        {
            get
            {
                if (PageScaling.None == _pageScalingSet.Scaling
                    || PageScaling.CustomSquare == _pageScalingSet.Scaling
                    || PageScaling.Custom == _pageScalingSet.Scaling)
                {
                    return nm.psk_prefix;
                }
                else
                {
                    return nm.ralvirix_prefix;
                }
            }
        }

        /// <summary>
        /// Returns true as soon as any one of the four settings is non-null. For example, Scaling
        /// null with Scale 150 returns true.
        /// </summary>
        bool IsChanged()
        {
            if (null == _pageScalingSet.Scaling
                && null == _pageScalingSet.Scale
                && null == _pageScalingSet.ScaleWidth
                && null == _pageScalingSet.ScaleHeight)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}

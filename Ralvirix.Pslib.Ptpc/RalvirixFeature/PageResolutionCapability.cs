/*
 * Collects the PageResolution options that a print capabilities document offers. FEATURE_PATH uses
 * the psk prefix, and GetOptionNodes selects each option's name node. Every name that maps to the
 * PageResolution enum is added to a private list that callers read through Capabilities. Unknown
 * names are logged as errors and skipped.
 */
using System.Xml.XPath;
using System.Xml;
using System;
using Ralvirix.Pslib.Util;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    internal class PageResolutionCapability : RalvirixFeaturePrintCapabilities
    {
        static private string KEYWORD = "PageResolution";

        /// <summary>
        /// Holds only enum values; no ResolutionX or ResolutionY numbers are read from the
        /// capabilities document.
        /// </summary>
        private List<PageResolution> _capabilities = new List<PageResolution>();

        internal PageResolutionCapability(Stream pc_stream)
            : base(pc_stream)
        {
            FEATURE_PATH = CreateFeaturePath(nm.psk_prefix, KEYWORD);

            // A null result means an XPathException was caught and logged; Capabilities then stays
            // empty.
            XmlNodeList optionNodes = GetOptionNodes(_xmlDocument_pc);
            if (optionNodes == null)
            {
                return;
            }

            foreach (XmlNode optionNode in optionNodes)
            {
                Type enumType = typeof(PageResolution);
                string nodeValue = optionNode.Value;
                PageResolution? pageResolution = (PageResolution?)GetValueFromOptionNode(enumType, nodeValue);
                if (pageResolution == null)
                {
                    Logger.Error(String.Format
                        ("PageResolution{0} is not supported.", nodeValue));
                }
                else
                {
                    _capabilities.Add(pageResolution.Value);
                }
            }
        }

        /// <summary>
        /// Same query shape as the paper size capability: FEATURE_PATH/OPTION_TAG/NAME_ATTR from
        /// the document element, returning null on an XPathException.
        /// </summary>
        private XmlNodeList GetOptionNodes(XmlDocument xmldoc_pc)
        {
            XmlNodeList optionNodes = null;

            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(FEATURE_PATH);
                sb.Append("/");
                sb.Append(OPTION_TAG); ;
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
        /// Returns a fresh read-only wrapper over the same list on each call.
        /// </summary>
        internal ReadOnlyCollection<PageResolution> Capabilities
        {
            get
            {
                return new ReadOnlyCollection<PageResolution>(_capabilities);
            }
        }
    }
}

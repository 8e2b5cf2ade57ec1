/*
 * Reads the PageScaling options a print capabilities document offers and keeps those that map to a
 * PageScaling member, in document order. The constructor queries option name nodes through
 * GetOptionNodes, converts each value, and logs and skips those that do not convert. The kept
 * values are exposed through Capabilities.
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
    class PageScalingCapability : RalvirixFeaturePrintCapabilities
    {
        static string KEYWORD = "PageScaling";
        List<PageScaling> _capabilities = new List<PageScaling>();

        internal PageScalingCapability(Stream pc_stream) : base(pc_stream)
        {
            FEATURE_PATH = CreateFeaturePath(nm.psk_prefix, KEYWORD);

            XmlNodeList nodes = GetOptionNodes(_xmlDocument_pc);
            // A failed XPath query yields null here, which leaves the capability list empty.
            if (null == nodes)
                return;

            foreach (XmlNode node in nodes)
            {
                Type type = typeof(PageScaling);
                string keyWord = node.Value;
                // A null result means the value has no PageScaling counterpart; values that do
                // convert are all kept, duplicates included.
                PageScaling? capability = (PageScaling?)GetValueFromOptionNode(type, keyWord);
                if (null == capability)
                {
                    Logger.Error(string.Format("PageScaling{0} is not supported.", keyWord));
                    continue;
                }
                _capabilities.Add(capability.Value);
            }
        }

        XmlNodeList GetOptionNodes(XmlDocument xmldoc_pc)
        {
            XmlNodeList node = null;

            try
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(FEATURE_PATH);
                builder.Append("/");
                builder.Append(OPTION_TAG);
                builder.Append("/");
                builder.Append(NAME_ATTR);
                node = xmldoc_pc.DocumentElement.SelectNodes(builder.ToString(), nm.namespace_manager);
            }
            catch (XPathException e)
            {
                // The exception is logged and swallowed, so the caller sees the failure as having
                // no options.
                Logger.Debug(e.Message);
            }

            return node;
        }

        internal ReadOnlyCollection<PageScaling> Capabilities
        {
            // Each call wraps the live list in a new read-only view, so callers cannot add or
            // remove entries.
            get { return new ReadOnlyCollection<PageScaling>(_capabilities); }
        }
    }
}

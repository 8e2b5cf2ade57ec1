/*
 * Collects the JobHolePunch options that a print capabilities document offers for the feature
 * named with the psk prefix. GetOptionNodes selects the name attribute of every option under
 * FEATURE_PATH. The constructor strips each value's prefix and keeps it only if the enum defines
 * that name, logging the rest as errors. The list is filled once at construction and handed out
 * read-only by Capabilities.
 */
using System.IO;
using System.Text;
using System.Xml;
using System;
using Ralvirix.Pslib.Util;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.XPath;

namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    /// <summary>
    /// プリンタで有効なスキーマ機能をExtentClass取得するための
    /// 情報を保持する。
    /// </summary>
    class JobHolePunchCapability : RalvirixFeaturePrintCapabilities
    {
        private static string KEYWORD = "JobHolePunch";

        /// <summary>
        /// Only the constructor adds to this list, keeping document order and any repeated names.
        /// </summary>
        private List<JobHolePunch> _capabilities = new List<JobHolePunch>();

        internal JobHolePunchCapability(Stream pc_stream)
            : base(pc_stream)
        {
            FEATURE_PATH = CreateFeaturePath(nm.psk_prefix, KEYWORD);

            // Optionのnameタグ一覧を取得
            XmlNodeList optionNodeList = GetOptionNodes(_xmlDocument_pc);
            // A null list means the XPath query threw inside GetOptionNodes; the constructor then
            // leaves the capability list empty.
            if (optionNodeList == null)
            {
                return;
            }

            // 機能を保持する
            Type type;
            string value;
            JobHolePunch? capability;
            foreach (XmlNode option in optionNodeList)
            {
                type = typeof(JobHolePunch);
                value = option.Value;
                // For a name of psk:FourHolePunch, the text after the first colon, FourHolePunch,
                // is what is matched against the enum, case-sensitively.
                capability = (JobHolePunch?)GetValueFromOptionNode(type, value);
                if (capability == null)
                {
                    Logger.Error(string.Format("JobHolePunch{0} is not supported.", value));
                    continue;
                }
                _capabilities.Add((JobHolePunch)capability);
            }
        }

        private XmlNodeList GetOptionNodes(XmlDocument xmldoc_pc)
        {
            XmlNodeList optionNodeList = null;
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(FEATURE_PATH);
                sb.Append("/");
                sb.Append(OPTION_TAG);
                sb.Append("/");
                sb.Append(NAME_ATTR);
                // The final @name step makes the result a list of attribute nodes whose Value is
                // the option name.
                optionNodeList = xmldoc_pc.DocumentElement.SelectNodes(sb.ToString(), nm.namespace_manager);

            }
            catch (XPathException xPathException)
            {
                Logger.Debug(xPathException.Message);
            }
            return optionNodeList;
        }

        /// <summary>
        /// A fresh read-only wrapper over the same list is returned on each call.
        /// </summary>
        internal ReadOnlyCollection<JobHolePunch> Capabilities { get { return new ReadOnlyCollection<JobHolePunch>(_capabilities); } }
    }
}

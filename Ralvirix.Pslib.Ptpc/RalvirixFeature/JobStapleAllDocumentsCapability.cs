/*
 * Builds the list of JobStapleAllDocuments values that the capabilities document offers. The
 * constructor sets FEATURE_PATH to the psk-prefixed JobStapleAllDocuments feature and selects the
 * nodes under its options. It then converts each node's Value with GetValueFromOptionNode. Values
 * that cannot be converted are logged as errors and skipped. Capabilities then exposes the result
 * as a read-only view.
 */
namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Windows.Xps.Packaging;
    using System.Xml;

    using Ralvirix.Pslib.Util;

    internal class JobStapleAllDocumentsCapability : RalvirixFeaturePrintCapabilities
    {
		private static string KEYWORD = "JobStapleAllDocuments";

        /// <summary>
        /// Filled only by the constructor, in document order; a value listed twice in the document
        /// is added twice.
        /// </summary>
        private List<JobStapleAllDocuments> _capabilities = new List<JobStapleAllDocuments>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="pc_stream">Capability Stream</param>
        internal JobStapleAllDocumentsCapability(Stream pc_stream)
            : base(pc_stream)
        {
            FEATURE_PATH = CreateFeaturePath(nm.psk_prefix, KEYWORD);

            XmlNodeList optionNodes = GetOptionNodes(_xmlDocument_pc);

            // A null result (an XPath error caught in GetOptionNodes) leaves the list empty
            // instead of failing the constructor.
            if (optionNodes == null)
            {
                return;
            }

            foreach (XmlNode optionNode in optionNodes)
            {
                Type t = typeof(JobStapleAllDocuments);
                string optionNodeValue = optionNode.Value;
                // A null result means the node's text does not map to a JobStapleAllDocuments
                // member. That option is reported and left out, and the loop continues.
                JobStapleAllDocuments? capability = (JobStapleAllDocuments?)GetValueFromOptionNode(t, optionNodeValue);

                if (capability == null)
                {
                    Logger.Error(string.Format("JobStapleAllDocuments{0} is not supported.", optionNodeValue));
                    continue;
                }

                _capabilities.Add((JobStapleAllDocuments)capability);
            }
        }

        /// <summary>
        /// Selects nodes with the path FEATURE_PATH/OPTION_TAG/NAME_ATTR. It catches only
        /// XPathException, logs it at debug level and returns null.
        /// </summary>
        private XmlNodeList GetOptionNodes(XmlDocument xmldoc_pc)
        {
            XmlNodeList optionNodes = null;

            try
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(FEATURE_PATH);
                builder.Append("/");
                builder.Append(OPTION_TAG);
                builder.Append("/");
                builder.Append(RalvirixFeaturePrintCapabilities.NAME_ATTR);

                optionNodes = xmldoc_pc.DocumentElement.SelectNodes(builder.ToString(), nm.namespace_manager);
            }
            catch (System.Xml.XPath.XPathException exception)
            {
                Logger.Debug(exception.Message);
            }

            return optionNodes;
        }



        internal System.Collections.ObjectModel.ReadOnlyCollection<JobStapleAllDocuments> Capabilities
        {
            get
            {
                // Each call wraps the live list in a new read-only view, so callers cannot add or
                // remove entries.
                return new System.Collections.ObjectModel.ReadOnlyCollection<JobStapleAllDocuments>(_capabilities);
            }
        }



    }
}

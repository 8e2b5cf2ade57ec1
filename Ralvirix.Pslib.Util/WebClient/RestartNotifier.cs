/*
 * Asks the local portal to restart a print job by posting Restart=1 to a plugin-specific path
 * chosen from the ParentID app setting. Only three exact ParentID values map to a path; any other
 * value returns silently without a request.
 */
using System;
using System.Net;
using System.Collections.Specialized;
using System.Configuration;

namespace Ralvirix.Pslib.Util.WebClient
{  
    /// <summary>
    /// Class to retry the print job 
    /// </summary>
    public class RestartNotifier : ClientPortalConnector
    {
        private static readonly String URI_FORMAT = "http://localhost:{0}/print/{1}/restart";

        private static readonly String KEY_RESTART = "Restart";
      

        private static readonly string VALUE_ID = ConfigurationManager.AppSettings["ParentID"];

        /// <summary>
        /// Request to retry the Print Job 
        /// </summary>
        public static void SendRequest()
        {
            RestartNotifier notifier = new RestartNotifier();
            notifier._Write();
        }

        private void _Write()
        {
            NameValueCollection valueCollection = new NameValueCollection();
            valueCollection.Add(KEY_RESTART, "1");
            string uriString;
            string parentId = ConfigurationManager.AppSettings["ParentID"];
            // set URI depend on Parent ID

            if (parentId == "com.ralvirix.gamelan.plugin.print.ecoprint")
            {
                uriString = String.Format(URI_FORMAT, ConfigurationManager.AppSettings["HttpPortNumber"],"ecoprint");
            }
            else if (parentId == "com.ralvirix.gamelan.plugin.print.rulebasedprint")
            {
                uriString = String.Format(URI_FORMAT, ConfigurationManager.AppSettings["HttpPortNumber"], "rulebasedprint");
            }
            else if (parentId == "com.ralvirix.gamelan.plugin.print.bindprint")
            {
                uriString = String.Format(URI_FORMAT, ConfigurationManager.AppSettings["HttpPortNumber"], "bindprint");
            }
            else
            {
                // uncontrollable, return.
                return;
            }

            // The post is started without waiting for a reply, so SendRequest reports nothing
            // back. If the port setting is empty, ConnectAsync throws NotSupportedException to the
            // caller.
            ConnectAsync(new Uri(uriString), valueCollection);
        }
    }
}

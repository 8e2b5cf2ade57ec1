/*
 * Posts one print log record as form fields to a local HTTP endpoint and reports whether the post
 * got a reply. Write creates a fresh instance per call. _Write first rejects records missing a
 * required field, then builds the form and sends it through the base class Connect. Connect
 * returns null when the ParentID and port settings do not enable the portal or when the request
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Collections.Specialized;
using System.Configuration;

namespace Ralvirix.Pslib.Util.WebClient
{
    /// <summary>
    /// PrintLogger writing information to the notifier class.
    /// </summary>
    public class PrintLoggerNotifier : ClientPortalConnector
    {
        private static readonly String URI_FORMAT = "http://localhost:{0}/print/printlog/write";
        /// <summary>
        /// Built once, on first use of the class, from the HttpPortNumber setting, so the port
        /// stays fixed for the life of the application domain.
        /// </summary>
        private static readonly String URI = String.Format(URI_FORMAT, ConfigurationManager.AppSettings["HttpPortNumber"]);

        private static readonly String KEY_PRINTTIMESTAMP = "PrintTimestamp";
        private static readonly String KEY_JOBNAME = "JobName";
        private static readonly String KEY_USERNAME = "UserName";
        private static readonly String KEY_PAPERCOUNT = "PaperCount";
        private static readonly String KEY_PAGECOUNT = "PageCount";
        private static readonly String KEY_COPIES = "Copies";
        private static readonly String KEY_PRINTERNAME = "PrinterName";
        private static readonly String KEY_COLOR = "Color";
        private static readonly String KEY_DUPLEX = "Duplex";
        private static readonly String KEY_NUP = "Nup";

        private static readonly string VALUE_ID = ConfigurationManager.AppSettings["ParentID"];

        /// <summary>
        /// Write the Print Log
        /// </summary>
        /// <param name="printLogData">The Print Log Data</param>
        /// <returns>Result value</returns>
        public static bool Write(PrintLogParameters printLogData)
        {
            PrintLoggerNotifier notifier = new PrintLoggerNotifier();
            return notifier._Write(printLogData);
        }

        private bool _Write(PrintLogParameters parameters)
        {
            if (!CheckParameters(parameters))
            {
                return(false);
            }

            NameValueCollection valueCollection = new NameValueCollection();

            // Timestamp, job name and printer name are optional and are left out of the form
            // entirely when null or empty.
            if (!String.IsNullOrEmpty(parameters.PrintTimestamp))
            {
                valueCollection.Add(KEY_PRINTTIMESTAMP, parameters.PrintTimestamp);
            }

            if (!String.IsNullOrEmpty(parameters.JobName))
            {
                valueCollection.Add(KEY_JOBNAME, parameters.JobName);
            }

            if (!String.IsNullOrEmpty(parameters.PrinterName))
            {
                valueCollection.Add(KEY_PRINTERNAME, parameters.PrinterName);
            }

            // These seven values are never empty here, because CheckParameters has already
            // rejected the record otherwise.
            valueCollection.Add(KEY_USERNAME, parameters.UserName);
            valueCollection.Add(KEY_PAPERCOUNT, parameters.PaperCount);
            valueCollection.Add(KEY_PAGECOUNT, parameters.PageCount);
            valueCollection.Add(KEY_COPIES, parameters.Copies);
            valueCollection.Add(KEY_COLOR, parameters.Color);
            valueCollection.Add(KEY_DUPLEX, parameters.Duplex);
            valueCollection.Add(KEY_NUP, parameters.NUp);

            Dictionary<string, string> props = Connect(new Uri(URI), valueCollection);

            // Connect yields null on a disabled configuration or on any exception, including a
            // reply with a pair lacking '=' or a repeated key. An empty reply yields an empty
            // dictionary and still counts as success.
            if (props == null)
            {
                return false;
            }

            return true;
        }

        private bool CheckParameters(PrintLogParameters parameters)
        {
            if (parameters == null)
            {
                return false;
            }

            // Any one of the seven required values being null or empty fails the check. For
            // example, a record with Copies "" but everything else set is logged at debug level,
            // and Write returns false without any HTTP request.
            if (String.IsNullOrEmpty(parameters.UserName) || String.IsNullOrEmpty(parameters.PaperCount) ||
                String.IsNullOrEmpty(parameters.PageCount) || String.IsNullOrEmpty(parameters.Copies) ||
                String.IsNullOrEmpty(parameters.Color) || String.IsNullOrEmpty(parameters.Duplex) ||
                String.IsNullOrEmpty(parameters.NUp))
            {
                Logger.Debug(String.Format("UserName[{0}], PaperCount[{1}], PageCount[{2}], Copies[{3}], Color[{4}], Duplex[{5}], NUp[{6}]", 
                                            parameters.UserName, parameters.PaperCount, parameters.PageCount, parameters.Copies,
                                            parameters.Color, parameters.Duplex, parameters.NUp));
                return false;
            }

            return true;
        }
    }
}

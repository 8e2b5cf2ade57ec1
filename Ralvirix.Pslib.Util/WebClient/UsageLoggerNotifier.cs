/*
 * Sends usage-log events as form posts to a local portal endpoint without waiting for a reply.
 * Both static entry points create a new notifier and call one of two _Write overloads. The
 * overloads differ only in whether the id field comes from the ParentID app setting or from the
 * caller. An event always carries its function name; timestamp and message are sent only when
 * non-zero and non-empty.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;

namespace Ralvirix.Pslib.Util.WebClient
{
    /// <summary>
    /// UsageLoggerFunction
    /// </summary>
    public enum UsageLoggerFunction : int
    {
        COPY_PRINT_BACK = 1,
        SCAN_AND_PRINT = 2,
        SCAN_AND_STORE_FILE = 3,
        PRINT_FROM_CLOUD = 4,
        APP_START_UP = 5,
        WIZARD_SETUP = 6,
        /// <summary>
        /// Members from here on take implicit values continuing from 6, so RuleCustomized is 7 and
        /// CapturePrintingFromScreen is 19. The form sends the member name, not the number, so
        /// renaming a member changes what is sent.
        /// </summary>
        RuleCustomized,
        FlowControllerFlowExecuted,
        DeviceFunctionARCPC,
        Print,
        PrintDriver,
        PrintSetting,
        JobTracking,
        Driver,
        OnlyEconomyCheck,
        EconomyCheck,
        PreviewScreen,
        EasyPrintDialog,
        CapturePrintingFromScreen
    }

    /// <summary>
    /// UsageLoggerNotifier
    /// </summary>
    public class UsageLoggerNotifier : ClientPortalConnector
    {
        private static readonly String URI_FORMAT = "http://localhost:{0}/core/usagelog/write";
        private static readonly String URI = String.Format(URI_FORMAT, ConfigurationManager.AppSettings["HttpPortNumber"]);

        private static readonly String KEY_TIMESTAMP = "timestamp";
        private static readonly String KEY_FUNCTION = "function";
        private static readonly String KEY_MESSAGE = "message";
        private static readonly String KEY_ID = "id";

        private static readonly string VALUE_ID = ConfigurationManager.AppSettings["ParentID"];

        /// <summary>
        /// Write
        /// </summary>
        /// <param name="function">UsageLoggerFunction</param>
        /// <param name="message">メッセージ</param>
        /// <param name="timestamp">タイムスタンプ</param>
        public static void Write(UsageLoggerFunction function, string message = null, long timestamp = 0)
        {
            UsageLoggerNotifier notifier = new UsageLoggerNotifier();
            // With three arguments whose last is a long, this binds to the overload that fills id
            // from ParentID.
            notifier._Write(function, message, timestamp);
        }

        /// <summary>
        /// WriteWithID
        /// </summary>
        /// <param name="function">UsageLoggerFunction</param>
        /// <param name="id">ID</param>
        /// <param name="message">メッセージ</param>
        /// <param name="timestamp">タイムスタンプ</param>
        public static void WriteWithId(UsageLoggerFunction function, string id, string message = null, long timestamp = 0)
        {
            UsageLoggerNotifier notifier = new UsageLoggerNotifier();
            notifier._Write(function, id, message, timestamp);
        }

        private void _Write(UsageLoggerFunction function, string message, long timestamp = 0)
        {
            NameValueCollection valueCollection = new NameValueCollection();
            // Zero is the default and means no timestamp field is sent; any other value is sent as
            // its decimal text.
            if (timestamp != 0)
            {
                valueCollection.Add(KEY_TIMESTAMP, timestamp.ToString());
            }
            valueCollection.Add(KEY_FUNCTION, function.ToString());
            if (!String.IsNullOrEmpty(message))
            {
                valueCollection.Add(KEY_MESSAGE, message);
            }
            valueCollection.Add(KEY_ID, VALUE_ID);

            // ConnectAsync throws NotSupportedException when the ParentID and port settings do not
            // enable the portal. Otherwise the post starts, and only a WebException raised while
            // starting it is logged.
            ConnectAsync(new Uri(URI), valueCollection);
        }

        private void _Write(UsageLoggerFunction function, string id, string message, long timestamp = 0)
        {
            NameValueCollection valueCollection = new NameValueCollection();
            if (timestamp != 0)
            {
                valueCollection.Add(KEY_TIMESTAMP, timestamp.ToString());
            }
            valueCollection.Add(KEY_FUNCTION, function.ToString());
            if (!String.IsNullOrEmpty(message))
            {
                valueCollection.Add(KEY_MESSAGE, message);
            }
            valueCollection.Add(KEY_ID, id);

            ConnectAsync(new Uri(URI), valueCollection);
        }
    }
}

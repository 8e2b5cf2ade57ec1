using Ralvirix.Pslib.Util.WebClient;

namespace Ralvirix.ClientPortal.PrintDialogParts
{
    /// <summary>
    /// プリンターの状態監視のポーリング情報
    /// </summary>
    class PrinterMonitorInfo
    {
        /// <summary>
        /// ポーリング間隔[msec]
        /// </summary>
        public int WaitTimeout { get; set; }
        /// <summary>
        /// プリンターの状態
        /// </summary>
        public PrinterStatus PrinterStatus { get; set; }
        /// <summary>
        /// プリンター側で監視URLにアクセスしてきた時に、どの定期監視が動いていたかを判別するための情報
        /// </summary>
        public int Spec { get; set; }

        /// <summary>
        /// newオペレータ
        /// </summary>
        /// <param name="waitTimeout">ポーリング間隔[msec]</param>
        /// <param name="printerStatus">プリンターの状態</param>
        /// <param name="spec">定期監視の判別情報</param>
        internal PrinterMonitorInfo(int waitTimeout, PrinterStatus printerStatus, int spec)
        {
            // The poll interval is in milliseconds. Spec records which monitoring run was active
            // when the printer calls the monitoring URL, and it is stored unchanged.
            WaitTimeout = waitTimeout;
            PrinterStatus = printerStatus;
            Spec = spec;
        }
    }
}

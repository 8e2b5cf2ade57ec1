using System;

namespace Ralvirix.ClientPortal.PrintParts
{
    /// <summary>
    /// 印刷オプションを格納するクラスです。
    /// </summary>
    public class PrintOption
    {
        /// <summary>
        /// 印刷先プリンタ名を取得或いは設定します
        /// </summary>
        public String PrinterName { get; set; }

        /// <summary>
        /// 印刷チケットを取得或いは設定します
        /// </summary>
        public String PrintTicket { get; set; }

        /// <summary>
        /// PSLib追跡を行うかを取得或いは設定します(True-行う)
        /// </summary>
        public Boolean TrackingJob { get; set; }

        /// <summary>
        /// 印刷ログの出力を行うかを取得或いは設定を行います(True-行う)
        /// </summary>
        public Boolean OutputPrintLog { get; set; }
    }
}

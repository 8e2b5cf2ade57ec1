using System;

namespace Ralvirix.ClientPortal.PrintParts
{
    /// <summary>
    /// PSLibの印刷ジョブのトラック用スレッドパラメータを管理します
    /// </summary>
    class JobTrackigThreadParams
    {
        /// <summary>
        /// 印刷ジョブ追跡スレッドパラメータを初期化します
        /// </summary>
        /// <param name="printerName">プリンタ名</param>
        internal JobTrackigThreadParams(String printerName) {
            // Stores the printer name exactly as given, with no null or empty check.
            pritnerName = printerName;
        }

        /// <summary>
        /// プリンタ名
        /// </summary>
        internal String pritnerName { get; set; }
    }
}

/*
 * Bundles an index, a thread and a stop event into one record; the stop event starts unsignalled,
 * and all three setters are internal.
 */
using System;
using System.Threading;

namespace Ralvirix.ClientPortal.PrintDialogParts
{
    /// <summary>
    /// Printerソケット監視スレッド終了制御クラス
    /// 
    /// 必要なソケット分インスタンスを生成し管理する
    /// </summary>
    internal class PrinterMonitorCtrl
    {
        // プロパティ
        public int Index
        {
            internal set; get;
        }

        // プロパティ
        public Thread Thread
        {
            internal set; get;
        }

        // プロパティ
        public AutoResetEvent StopEvent
        {
            internal set; get;
        }
        // コンストラクタ
        public PrinterMonitorCtrl(int index, Thread thread)
        {
            Index = index;
            Thread = thread;
            StopEvent = new AutoResetEvent(false);
        }
    }
}

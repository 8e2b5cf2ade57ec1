/*
 * Starts the thread that serves bind-print requests on a named pipe, and stops it by sending that
 * thread a control request through the same pipe. Start hands the shared filter to the thread
 * inside a ThreadParams object. Close holds a lock so that two callers cannot both signal the
 * thread and abort it.
 */
using System.Threading;
using Ralvirix.Pslib.Util;

namespace Ralvirix.ClientPortal.DrvInputParts {
    class BindPrintConnector {

        private Thread th;

        /// <summary>
        /// These are the control requests the receiver understands; it parses any other line it
        /// reads as a bind job command.
        /// </summary>
        public static readonly string REQUEST_CLOSE = "close";
        public static readonly string REQUEST_ABORT = "abort";

        public void Start(BindPrintFilter bindPrintFilter)
        {
            try {
                ThreadParams tp = new ThreadParams(bindPrintFilter);

                BindPrintRequestReceiver receiver = new BindPrintRequestReceiver();
                th = new Thread(receiver.Start);
                th.Name = "BindPrintRequestReceiverThread";
                th.Start(tp);
            } catch {
                Logger.Error("[BindJob]Cannot start BindPrintRequestReceiverThread");
            }
        }

        private object lockObject = new object();

        /// <summary>
        /// Returns true when the thread is gone. That happens when the receiver answered "1" (for a
        /// close request only if its filter is idle, for an abort always) or when Start never left
        /// a thread. A "0" reply, a connect timeout or an exception keeps the thread and returns
        /// false.
        /// </summary>
        public bool Close(bool force)
        {
            bool closed = true;

            try {
                lock (lockObject)
                {
                    if (th == null)
                    {
                        Logger.Debug("BindPrintRequestReceiverThread has already aborted.");

                        return closed;
                    }

                    string request = force ? REQUEST_ABORT : REQUEST_CLOSE;
                    string pipeName = BindPrintRequestReceiver.PIPE_NAME;
                    NamedPipeWriter writer = new NamedPipeWriter(pipeName);
                    closed = writer.Sender(request);
                    if (closed)
                    {
                        Logger.Debug("Abort BindPrintRequestReceiverThread.");
                        th.Abort();
                        th = null;
                    }
                    else
                    {
                        Logger.Debug("BindPrintRequestReceiverThread is not aborted.");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Debug(ex.Message + "\n" + ex.StackTrace);
                closed = false;
            } 

            return closed;
        }
    }

    class ThreadParams
    {
        public BindPrintFilter bindPrintFilter;
        public ThreadParams(BindPrintFilter bindPrintFilter)
        {
            this.bindPrintFilter = bindPrintFilter;
        }
    }
}

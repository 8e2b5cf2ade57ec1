/*
 * Runs as a Windows service that finds every installed printer carrying the printer-data value
 * "rnotdrv_scope::pslib::solution", reads a mailslot name from each, and starts one PrintDataAgent
 * per name. Each agent has a PrintDataReceiver thread that reads print-event text from its
 * mailslot and passes it back to the agent. The agent parses the text and queues it on a per-user
 * DataManager, whose PrintDataSender thread consumes the queue. On stop, each agent tells its
 * receiver to quit and each DataManager copies its unsent job files into the data folder and lists
 * them in "<name>.list". The next agent constructor replays that list before its receiver may read
 * new data. Files that could not be deleted are written to DeleteFiles.list, and OnStart removes
 * them on the next run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceProcess;
using Ralvirix.Pslib.Util;
using System.Threading;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Drawing.Printing;

namespace Ralvirix.ClientPortal.RPSLibService
{
    /// <summary>
    /// The service shell: OnStart discovers mailslots and builds the agents, and OnStop tears them
    /// down and cleans the work folders.
    /// </summary>
    public class RPSLibService : ServiceBase
    {
        /// <summary>
        /// One agent per mailslot name, in the order MailSlotListUp found them; OnStop walks this
        /// array.
        /// </summary>
        PrintDataAgent[] _plugininfo;
        /// <summary>
        /// Mailslot names read from printer data; filled only by MailSlotListUp.
        /// </summary>
        ArrayList _mailslotary;
        private IContainer components;

        public RPSLibService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // The log file name is set first, so every later log call in startup goes to the
            // configured log path.
            Logger.SetLogfileName(CommonPath.LogPath());

            Logger.DebugLogger("Start RPSLibService.");

            // データ格納先ディレクトリを作成
            try
            {
                // A failure to create the data directory is logged, and startup continues anyway.
                if (!File.Exists(CommonPath.DataPath()))
                {
                    Directory.CreateDirectory(CommonPath.DataPath());
                }
            }
            catch (Exception)
            {
                Logger.ErrorLogger(string.Format("Directory.CreateDirectory({0})", CommonPath.DataPath()));
            }

            // 削除しないでスルーされたファイルを削除
            try
            {
                // DeleteFiles.list holds one path per line, written by the previous OnStop for
                // files it could not delete then.
                if (File.Exists(string.Format(@"{0}\DeleteFiles.list", CommonPath.DataPath())))
                {
                    string tempfilepath;
                    StreamReader sr = new StreamReader(string.Format(@"{0}\DeleteFiles.list", CommonPath.DataPath()));

                    // Peek returns -1 at end of stream, so the loop stops after the last line.
                    while (0 <= sr.Peek())
                    {
                        // Each line has its own try, so a file that is still locked is logged and
                        // skipped, and the remaining paths are still deleted.
                        try
                        {
                            tempfilepath = sr.ReadLine();
                            if (File.Exists(tempfilepath))
                            {
                                File.Delete(tempfilepath);
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.DebugLogger(e.ToString());
                        }
                    }
                    sr.Close();
                    // The list is removed even if some deletions failed; those files are not
                    // written back to it.
                    File.Delete(string.Format(@"{0}\DeleteFiles.list", CommonPath.DataPath()));
                }
            }
            catch (Exception e)
            {
                Logger.DebugLogger(e.ToString());
            }


            try
            {
                // MailSlotListUp adds to this list and does not clear it; retries happen only
                // while it is still empty.
                _mailslotary = new ArrayList();

                // インストールされているパッケージの格納先をチェックする
                bool bProc = false;
                int iCount = 0;
                // Startup waits until at least one printer reports a mailslot name, because the
                // agents need those names.
                while (!bProc)
                {
                    bProc = MailSlotListUp();

                    if (bProc)
                    {
                        break;
                    }
                    else if (150 < iCount)
                    {
                        // iCount grows by one after each failed attempt, and the test sits before
                        // the sleep, so the service gives up on the 152nd failure, after 151
                        // sleeps of 2 s, about five minutes. StopService is used here rather than
                        // Stop so that the stop runs on a timer thread after OnStart has returned.
                        StopService();
                        return;
                    }
                    else
                    {
                        Logger.DebugLogger("Retry MailSlotListUp().");
                        Thread.Sleep(2000);
                        iCount++;
                    }
                }

                // Each PrintDataAgent constructor starts its receiver thread and replays saved
                // data for that mailslot before the next agent is built.
                _plugininfo = new PrintDataAgent[_mailslotary.Count];
                int i = 0;
                foreach (string mailslot in _mailslotary)
                {
                    _plugininfo[i++] = new PrintDataAgent(mailslot);
                }
            }
            catch (Exception e)
            {
                Logger.ErrorLogger(string.Format("Error OnStart() : Error = {0}", e.ToString()));
                // Any failure while building agents stops the whole service through the delayed
                // timer path.
                StopService();
                return;
            }
            Logger.DebugLogger("Success RPSLibService start.");
        }

        /// <summary>
        /// Schedules Stop on a threading timer instead of calling it directly, so the current
        /// method can return first.
        /// </summary>
        public void StopService()
        {
            TimerCallback timerDelegate = new TimerCallback(ServiceStopTimer);
            // The first call comes after 5000 ms, and the callback then repeats every 10000 ms.
            Timer stateTimer = new Timer(timerDelegate, null, 5000, 10000);
        }

        /// <summary>
        /// Timer callback; runs on a thread-pool thread and calls ServiceBase.Stop, which in turn
        /// runs OnStop.
        /// </summary>
        public void ServiceStopTimer(object obj)
        {
            Logger.DebugLogger("Start ServiceStopTimer().");
            Stop();
            Logger.DebugLogger("End ServiceStopTimer().");
        }

        /// <summary>
        /// Shuts down every agent, then deletes temporary print files from the printer work folders
        /// and the data folder. It keeps the files that hold unsent jobs, and it records each file
        /// it cannot delete for the next OnStart.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                ArrayList arryworkfolder = new ArrayList();
                ArrayList arrysavefile = new ArrayList();

                //  Close all mailsrot.
                foreach (PrintDataAgent plugininfo in _plugininfo)
                {
                    // The work folders are copied before Delete is called, because Delete clears
                    // _printerworkfolder.
                    foreach (string folder in plugininfo._printerworkfolder)
                    {
                        arryworkfolder.Add(folder);
                    }

                    // Delete stops the receiver and the DataManagers; the DataManagers save unsent
                    // jobs into the data folder and fill _savefileary, which is read right after.
                    plugininfo.Delete();

                    foreach (string file in plugininfo._savefileary)
                    {
                        arrysavefile.Add(file);
                    }
                }

                // Opening the writer creates or truncates DeleteFiles.list now, so the sweep of
                // the data folder below finds it on disk.
                StreamWriter sw = new StreamWriter(string.Format(@"{0}\DeleteFiles.list", CommonPath.DataPath()));
                // The list file is added to the keep set so the data-folder sweep below does not
                // delete it.
                arrysavefile.Add(string.Format(@"{0}\DeleteFiles.list", CommonPath.DataPath()));

                // The data folder is removed from the work folders because the sweep below handles
                // it with its own keep rules.
                arryworkfolder.Remove(CommonPath.DataPath());
                foreach (string folder in arryworkfolder)
                {
                    // Only files whose names start with "yaxps" are removed from the printer work
                    // folders.
                    string[] filelist = Directory.GetFiles(folder, "yaxps*");
                    foreach (string file in filelist)
                    {
                        try
                        {
                            if (File.Exists(file))
                            {
                                File.Delete(file);
                            }
                        }
                        catch (Exception)
                        {
                            // A file that cannot be deleted now is recorded, and the next OnStart
                            // deletes it.
                            sw.WriteLine(file);
                        }
                    }
                }

                // work folder files
                string[] workfolderfilelist = Directory.GetFiles(CommonPath.DataPath(), "*");
                foreach (string file in workfolderfilelist)
                {
                    // The config file and every file that holds unsent jobs survive; the file-name
                    // compare ignores case, and the Contains test matches the full path.
                    if (string.Compare(Path.GetFileName(file), "RPSLibService.config", true) != 0 && !arrysavefile.Contains(file))
                    {
                        try
                        {
                            if (File.Exists(file))
                            {
                                File.Delete(file);
                            }
                        }
                        catch (Exception)
                        {
                            sw.WriteLine(file);
                        }
                    }
                }
                sw.Close();
            }
            catch (Exception e)
            {
                Logger.ErrorLogger(string.Format("Error OnStop() : Error = {0}", e.ToString()));
            }
            Logger.DebugLogger("Stop RPSLibService.");
        }

        [DllImport("winspool.Drv", EntryPoint = "OpenPrinter", SetLastError = true)]
        private static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter, out IntPtr hPrinter, IntPtr pd);

        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "GetPrinterData", SetLastError = true)]
        private static extern uint GetPrinterData(IntPtr hPrinter, string pValueName, out uint pType, Byte[] pData, uint nSize, out uint pcbNeeded);


        /// <summary>
        /// Asks every installed printer for the printer-data value and appends each value it
        /// decodes to _mailslotary. Returns true when the list holds at least one name, and false
        /// on none or on any exception.
        /// </summary>
        private bool MailSlotListUp()
        {
            try
            {
                IntPtr hPrinter = IntPtr.Zero;
                // A printer that cannot be opened is logged and skipped; it does not fail the
                // scan.
                foreach (string szPrinter in PrinterSettings.InstalledPrinters)
                {
                    if (OpenPrinter(szPrinter.Normalize(), out hPrinter, IntPtr.Zero))
                    {
                        uint type = 0;
                        Byte[] data = null;
                        uint size = 0;
                        uint needed = 0;
                        // First call with a null buffer and size 0 only reports the required byte
                        // count in needed.
                        GetPrinterData(hPrinter, "rnotdrv_scope::pslib::solution", out type, data, size, out needed);
                        // A needed of 0 means the printer has no such value, so it is skipped; it
                        // is still closed below.
                        if (0 < needed)
                        {
                            data = new Byte[needed];
                            size = needed;
                            needed = 0;

                            // A return of 0 (ERROR_SUCCESS) means the buffer was filled.
                            if (GetPrinterData(hPrinter, "rnotdrv_scope::pslib::solution", out type, data, size, out needed) == 0)
                            {
                                // Decodes all but the last byte of the value as UTF-8; for needed
                                // = 12, bytes 0 to 10 are decoded.
                                string mailslot = System.Text.Encoding.UTF8.GetString(data, 0, (int)(size - 1));
                                _mailslotary.Add(mailslot);
                                Logger.DebugLogger(string.Format("Success GetPrinterData({0} / portname = [{1}]).", szPrinter, mailslot));
                            }
                            else
                            {
                                Logger.DebugLogger(string.Format("Error GetPrinterData({0}).", szPrinter));
                            }
                        }
                        // Closed only on the branch where OpenPrinter succeeded and the handle is
                        // valid.
                        ClosePrinter(hPrinter);
                    }
                    else
                    {
                        Logger.DebugLogger(string.Format("Error OpenPrinter({0}).", szPrinter));
                        continue;
                    }
                }

                // An empty list leads OnStart to retry.
                if (0 < _mailslotary.Count)
                {
                    return true;
                }
                else
                {
                    Logger.InfoLogger("Solution not installed.");
                    return false;
                }
            }
            catch (Exception e)
            {
                Logger.ErrorLogger(string.Format("Error MailSlotListUp() : Error = {0}", e.ToString()));
                return false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ServiceName = "Service1";
        }
    }

    /// <summary>
    /// Owns one mailslot: it starts the receiver thread, routes parsed events to per-user
    /// DataManagers, and replays the jobs saved by the last shutdown.
    /// </summary>
    internal class PrintDataAgent
    {
        Thread _receivertrd;
        /// <summary>
        /// One DataManager per user name, created on first use by SendData and matched without
        /// regard to case.
        /// </summary>
        ArrayList _datamanagerary;
        PrintDataReceiver _receiver;
        ManualResetEvent _doneReceiverEvents;

        string _pluginname;

        /// <summary>
        /// Unsignaled until the constructor's replay of saved data finishes; the receiver thread
        /// blocks on it before reading the mailslot.
        /// </summary>
        public ManualResetEvent _doneRestartEvents { get; set; }
        /// <summary>
        /// Distinct directories of documents from startdocpost events; OnStop deletes "yaxps*"
        /// files in them.
        /// </summary>
        public ArrayList _printerworkfolder { get; set; }
        /// <summary>
        /// Paths of files saved by this agent's DataManagers at shutdown; OnStop must not delete
        /// them.
        /// </summary>
        public ArrayList _savefileary { get; set; }

        /// <summary>
        /// Per-user count of saved jobs whose documents still exist; it is turned into one
        /// restart-info event per user.
        /// </summary>
        [DataContract]
        public class RESTARTJOBS
        {
            [DataMember]
            public string username { get; set; }
            [DataMember]
            public uint jobcount { get; set; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pluginname">File and mailslot name of receive plug in API.</param>
        public PrintDataAgent(string pluginname)
        {
            _datamanagerary = new ArrayList();
            _printerworkfolder = new ArrayList();
            _savefileary = new ArrayList();
            _pluginname = pluginname;

            // The restart event must exist before the receiver thread starts, because that thread
            // waits on it at once.
            _doneRestartEvents = new ManualResetEvent(false); //ここを先に！！！

            _doneReceiverEvents = new ManualResetEvent(false);
            _receiver = new PrintDataReceiver(pluginname, _doneReceiverEvents, this);
            // The thread starts before replay, but it only creates its mailslot and then waits on
            // _doneRestartEvents, so saved jobs are queued before new ones.
            _receivertrd = new Thread(_receiver.StartPluginThread);
            _receivertrd.Start();

            // An empty data path skips replay, but the restart event below is still set.
            string datapath = CommonPath.DataPath();
            if (!string.IsNullOrEmpty(datapath))
            {
                //内部データで集計
                string datalistfile = string.Format(@"{0}\{1}.list", datapath, _pluginname);
                try
                {
                    // "<pluginname>.list" holds one saved object path per line, appended by
                    // DataManager.SaveData at the last shutdown.
                    if (File.Exists(datalistfile))
                    {
                        string lpfile;
                        StreamReader sr;
                        sr = new StreamReader(datalistfile);

                        ArrayList cancelrestart = new ArrayList();
                        ArrayList senddataary = new ArrayList();
                        ArrayList docary = new ArrayList();

                        while (0 <= sr.Peek())
                        {
                            lpfile = sr.ReadLine();
                            if (File.Exists(lpfile))
                            {
                                // Paths that no longer exist are skipped, and objects that fail to
                                // read are neither sent nor deleted.
                                PrintDataAnalyzer pd = new PrintDataAnalyzer(pluginname);
                                if (pd.ReadObject(lpfile))
                                {
                                    // A startdocpost entry is sorted one of two ways: if its
                                    // document file still exists, the user's restart count goes
                                    // up; otherwise the job is marked as lost.
                                    if (0 == string.Compare("startdocpost", pd.JOBSTATUS.@event, true))
                                    {
                                        if (File.Exists(pd.JOBSTATUS.documentpath))
                                        {
                                            bool bProc = false;
                                            foreach (RESTARTJOBS rs in cancelrestart)
                                            {
                                                // This user-name compare is case-sensitive, unlike
                                                // IsUserSenderInfo, so names that differ only in
                                                // case get separate counts.
                                                if (0 == string.Compare(rs.username, pd.JOBSTATUS.jobinfo1.pUserName))
                                                {
                                                    rs.jobcount++;
                                                    bProc = true;
                                                    break;
                                                }
                                            }

                                            if (!bProc)
                                            {
                                                RESTARTJOBS rs = new RESTARTJOBS();
                                                rs.username = pd.JOBSTATUS.jobinfo1.pUserName;
                                                rs.jobcount = 1;
                                                cancelrestart.Add(rs);
                                            }
                                        }
                                        else
                                        {
                                            // The job key is the JobId, an underscore, then the
                                            // submit time as a four-digit year and two-digit
                                            // month, day, hour, minute and second.
                                            docary.Add(string.Format("{0}_{1:0000}{2:00}{3:00}{4:00}{5:00}{6:00}",
                                                pd.JOBSTATUS.jobinfo1.JobId, pd.JOBSTATUS.jobinfo1.Submitted.wYear, pd.JOBSTATUS.jobinfo1.Submitted.wMonth,
                                                pd.JOBSTATUS.jobinfo1.Submitted.wDay, pd.JOBSTATUS.jobinfo1.Submitted.wHour,
                                                pd.JOBSTATUS.jobinfo1.Submitted.wMinute, pd.JOBSTATUS.jobinfo1.Submitted.wSecond));
                                        }
                                    }

                                    // Only entries read after a lost job's startdocpost are
                                    // dropped, because the key is added when that startdocpost is
                                    // read. This includes the startdocpost itself.
                                    if (!docary.Contains(string.Format("{0}_{1:0000}{2:00}{3:00}{4:00}{5:00}{6:00}",
                                                pd.JOBSTATUS.jobinfo1.JobId, pd.JOBSTATUS.jobinfo1.Submitted.wYear, pd.JOBSTATUS.jobinfo1.Submitted.wMonth,
                                                pd.JOBSTATUS.jobinfo1.Submitted.wDay, pd.JOBSTATUS.jobinfo1.Submitted.wHour,
                                                pd.JOBSTATUS.jobinfo1.Submitted.wMinute, pd.JOBSTATUS.jobinfo1.Submitted.wSecond)))
                                    {
                                        senddataary.Add(pd);
                                    }

                                    // 内部データ削除
                                    if (!string.IsNullOrEmpty(lpfile) && File.Exists(lpfile))
                                    {
                                        // Each saved object file is deleted once read, whether it
                                        // is sent or dropped.
                                        File.Delete(lpfile);
                                    }
                                }
                            }
                        }
                        sr.Close();
                        // The list is deleted after reading, so the replay runs once per saved
                        // shutdown.
                        if (!string.IsNullOrEmpty(datalistfile) && File.Exists(datalistfile))
                        {
                            File.Delete(datalistfile);
                        }


                        // 処理
                        foreach (RESTARTJOBS rs in cancelrestart)
                        {
                            // Restart-info events are sent before the replayed jobs, one per user,
                            // carrying that user's count of surviving documents.
                            PrintDataAnalyzer pd = new PrintDataAnalyzer(pluginname);
                            if (true == pd.SetRestartJobInfoObject(rs.username, rs.jobcount))
                            {
                                SendData(pd);
                            }
                        }

                        // Surviving events go out in the order they were read from the list.
                        foreach (PrintDataAnalyzer pd in senddataary)
                        {
                            SendData(pd);
                        }
                    }
                    else
                    {
                        // ファイルのデフォルト値を作成
                        DataManager datamanager = new DataManager("dummy", "dummy");
                        // Builds a DataManager and a PrintDataAnalyzer named "dummy" and deletes
                        // the DataManager at once; its sender thread starts and stops, and its
                        // empty queue makes SaveData return without writing.
                        datamanager.Delete();
                        PrintDataAnalyzer pd = new PrintDataAnalyzer("dummy");
                    }
                }
                catch (ArgumentException e)
                {
                    // Every replay failure is logged and swallowed, so the constructor still
                    // reaches the Set below and releases the receiver thread.
                    Logger.ErrorLogger(string.Format("Solution [{0}] : Error status = {1}", pluginname, e.ToString()));
                }
                catch (System.IO.FileNotFoundException e)
                {
                    Logger.ErrorLogger(string.Format("Solution [{0}] : Error status = {1}", pluginname, e.ToString()));
                }
                catch (System.IO.DirectoryNotFoundException e)
                {
                    Logger.ErrorLogger(string.Format("Solution [{0}] : Error status = {1}", pluginname, e.ToString()));
                }
                catch (System.OutOfMemoryException e)
                {
                    Logger.ErrorLogger(string.Format("Solution [{0}] : Error status = {1}", pluginname, e.ToString()));
                }
                catch (NotSupportedException e)
                {
                    Logger.ErrorLogger(string.Format("Solution [{0}] : Error status = {1}", pluginname, e.ToString()));
                }
                catch (System.IO.PathTooLongException e)
                {
                    Logger.ErrorLogger(string.Format("Solution [{0}] : Error status = {1}", pluginname, e.ToString()));
                }
                catch (System.UnauthorizedAccessException e)
                {
                    Logger.ErrorLogger(string.Format("Solution [{0}] : Error status = {1}", pluginname, e.ToString()));
                }
                catch (System.IO.IOException e)
                {
                    Logger.ErrorLogger(string.Format("Solution [{0}] : Error status = {1}", pluginname, e.ToString()));
                }
                catch (Exception e)
                {
                    Logger.ErrorLogger(string.Format("Error PluginInfo({0}) : Error = {1}", pluginname, e.ToString()));
                }
            }
            // Releases the receiver thread to start reading the mailslot; this runs on every path
            // through the constructor.
            _doneRestartEvents.Set();
        }

        /// <summary>
        /// End of process
        /// </summary>
        public void Delete()
        {
            try
            {
                //Mailslot Exit.
                MailSlotWriter mailslot = new MailSlotWriter();
                // Writing "stop_service" to its own mailslot makes ReceiveData end the loop when
                // it reads the message.
                if (true == mailslot.Create(_pluginname))
                {
                    mailslot.Write("stop_service");
                    mailslot.Close();
                }
                // Also clears the loop flag directly, so the thread still exits if the mailslot
                // message could not be sent.
                _receiver.StopPluginThread();
                // Waits up to 20 s for the receiver to close its mailslot; on timeout it sets the
                // event itself and goes on.
                if (false == _doneReceiverEvents.WaitOne(20000))
                {
                    _doneReceiverEvents.Set();
                    Logger.DebugLogger(string.Format("Timeout _doneReceiverEvents. [{0}]", _pluginname));
                }

                // Each DataManager is deleted only after the receiver has stopped or timed out, so
                // SaveData works on a queue the receiver is no longer meant to fill.
                foreach (DataManager data in _datamanagerary)
                {
                    data.Delete();

                    foreach (string file in data._savefileary)
                    {
                        _savefileary.Add(file);
                    }
                }
                _datamanagerary.Clear();
                // Cleared only after OnStop has copied the folders out.
                _printerworkfolder.Clear();
            }
            catch (Exception e)
            {
                Logger.ErrorLogger(string.Format("Error Delete({0}) : Error = {1}", _pluginname, e.ToString()));
            }
        }

        /// <summary>
        /// Queue a PrintDataAnalyzer object for sending by the user's DataManager.
        /// </summary>
        /// <param name="pd"></param>
        /// <returns></returns>
        public bool SendData(PrintDataAnalyzer pd)
        {
            // Finds or creates the DataManager for the job's user, queues the event on it, and
            // records the work folder of startdocpost documents. Returns false only for an empty
            // user name when no DataManager matches it.
            DataManager datamanager = IsUserSenderInfo(pd.JOBSTATUS.jobinfo1.pUserName);
            if (null == datamanager)
            {
                if (string.IsNullOrEmpty(pd.JOBSTATUS.jobinfo1.pUserName))
                {
                    Logger.ErrorLogger(string.Format("pUserName is empty. event = {0}", pd.JOBSTATUS.@event));
                    return false;
                }
                // A new DataManager starts its own sender thread in its constructor.
                datamanager = new DataManager(_pluginname, pd.JOBSTATUS.jobinfo1.pUserName);
                _datamanagerary.Add(datamanager);
            }
            datamanager.SetJobData(pd);
            // Only startdocpost events have a document whose folder is later cleaned by OnStop.
            if (0 == string.Compare(pd.JOBSTATUS.@event, "startdocpost", true))
            {
                string workfolder = Path.GetDirectoryName(pd.JOBSTATUS.documentpath);
                if (!_printerworkfolder.Contains(workfolder))
                {
                    _printerworkfolder.Add(workfolder);
                }
            }
            return true;
        }

        /// <summary>
        /// Check whether the user name is registered.
        /// </summary>
        /// <param name="user">User Name</param>
        /// <returns>Return to DataMangaer object</returns>
        public DataManager IsUserSenderInfo(string user)
        {
            // Linear search; the compare ignores case, so "Alice" and "alice" share one
            // DataManager.
            foreach (DataManager no in _datamanagerary)
            {
                if (0 == string.Compare(no.UserName, user, true))
                {
                    return no;
                }
            }
            return null;
        }

        /// <summary>
        /// Print data added to transmission.
        /// </summary>
        /// <param name="printdata"></param>
        /// <returns></returns>
        public bool AddPrintData(string printdata)
        {
            // Parses one mailslot message; text that fails to parse is dropped.
            PrintDataAnalyzer pd = new PrintDataAnalyzer(_pluginname);
            if (false == pd.SetObject(printdata))
            {
                return false;
            }

            // The result of SendData is ignored, so an event with an empty user name is only
            // logged.
            SendData(pd);
            return true;
        }
    }

    /// <summary>
    /// Holds one user's queue of events for one plugin, runs a PrintDataSender thread that is given
    /// this object, and at shutdown writes the unsent jobs to disk for replay.
    /// </summary>
    internal class DataManager
    {
        /// <summary>
        /// Non-synchronized Queue shared between SetJobData and the sender thread.
        /// </summary>
        Queue _senddataque;
        Thread _sendertrd;
        PrintDataSender _sender;
        ManualResetEvent _doneSenderEvents;

        /// <summary>
        /// Set after each enqueue and during Delete to wake the sender thread.
        /// </summary>
        public ManualResetEvent _doneSenderWaitvents { get; set; }

        /// <summary>
        /// Gates SetJobData; while unsignaled, each enqueue waits up to 20 s first.
        /// </summary>
        public ManualResetEvent _doneRestartWaitvents { get; set; }

        public string _pluginname { get; set; }
        public string _username { get; set; }
        /// <summary>
        /// Paths written by SaveData: the list file, copied documents, print tickets, page files
        /// and object files.
        /// </summary>
        public ArrayList _savefileary { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pluginname">Plugin name</param>
        /// <param name="username">User name</param>
        public DataManager(string pluginname, string username)
        {
            _savefileary = new ArrayList();
            _senddataque = new Queue();
            _doneSenderWaitvents = new ManualResetEvent(false);
            // Starts signaled, so SetJobData goes ahead at once unless the event is reset
            // elsewhere.
            _doneRestartWaitvents = new ManualResetEvent(true);

            _doneSenderEvents = new ManualResetEvent(false);
            // The sender is named "<pluginname>_<username>".
            _sender = new PrintDataSender(string.Format("{0}_{1}", pluginname, username), _doneSenderEvents, this);
            _sendertrd = new Thread(_sender.StartPluginThread);
            _sendertrd.Start();
            _pluginname = pluginname;
            _username = username;
        }

        /// <summary>
        /// PrintDataAnalyzer queue
        /// </summary>
        public Queue SendDataQueue
        {
            get
            {
                return _senddataque;
            }
        }

        /// <summary>
        /// Read-only user name
        /// </summary>
        public string UserName
        {
            get
            {
                return _username;
            }
        }

        /// <summary>
        /// Save a PrintDataAnalyzer object.
        /// </summary>
        /// <param name="pd">PrintDataAnalyzer object</param>
        public void SetJobData(PrintDataAnalyzer pd)
        {
            // After a 20 s timeout the event is still enqueued; only the delay is logged.
            if (false == _doneRestartWaitvents.WaitOne(20000))
            {
                Logger.DebugLogger(string.Format("Timeout _doneRestartWaitvents. [{0}]", _pluginname));
            }

            _senddataque.Enqueue(pd);
            // Signals after the enqueue, so the woken sender finds the item in the queue.
            _doneSenderWaitvents.Set();
        }

        /// <summary>
        /// Teminate the thread of sending.
        /// </summary>
        public void Delete()
        {
            // Wakes the sender thread so it can see the stop request instead of waiting for new
            // data.
            _doneSenderWaitvents.Set();
            _sender.StopPluginThread();
            if (false == _doneSenderEvents.WaitOne(20000))
            {
                _doneSenderEvents.Set();
                Logger.DebugLogger(string.Format("End _doneSenderEvents wait event. [{0}]", _pluginname));
            }
            // Closed only after the sender has finished or the 20 s wait ran out.
            _doneSenderWaitvents.Close();

            // Saves after the sender has stopped, so the queue left over is exactly what was not
            // sent.
            SaveData();
            _senddataque.Clear();
        }

        /// <summary>
        /// Save data not yet been transmitted.
        /// </summary>
        private void SaveData()
        {
            // Check output count.
            int datacount = _senddataque.Count;
            // An empty queue writes nothing, not even the list file.
            if (0 == datacount)
            {
                return;
            }

            ArrayList arry = new ArrayList();
            ArrayList arryCancel = new ArrayList();

            // First pass: collects the JobIds that have a startdocpost in the queue and the JobIds
            // that were cancelled.
            foreach (PrintDataAnalyzer pd in _senddataque)
            {
                if (0 == string.Compare("startdocpost", pd.JOBSTATUS.@event, true))
                {
                    arry.Add(pd.JOBSTATUS.jobinfo1.JobId);
                }
                else if (0 == string.Compare("cancel", pd.JOBSTATUS.@event, true))
                {
                    arryCancel.Add(pd.JOBSTATUS.jobinfo1.JobId);
                }
            }

            string srcfilepath;
            string destfilepath;

            string datapath = CommonPath.DataPath();
            // With no data path nothing can be saved, and the queued events are dropped by the
            // Clear in Delete.
            if (string.IsNullOrEmpty(datapath))
            {
                return;
            }

            try
            {
                // Opened in append mode, because every DataManager of the same plugin shares
                // "<pluginname>.list".
                using (StreamWriter sw = new StreamWriter(string.Format(@"{0}\{1}.list", datapath, _pluginname), true))
                {
                    // The list file is added to the keep set even if no entry ends up written to
                    // it.
                    _savefileary.Add(string.Format(@"{0}\{1}.list", datapath, _pluginname));

                    foreach (PrintDataAnalyzer pd in _senddataque)
                    {
                        // An event is saved only if it is not restartjobinfo, its JobId has a
                        // startdocpost in this queue, and that JobId was not cancelled. For a
                        // queue of startdocpost 5, endpage 5, endpage 6, startdocpost 8 and cancel
                        // 8, only the two events of job 5 are saved.
                        if (!((0 == string.Compare("restartjobinfo", pd.JOBSTATUS.@event, true)) || (0 > arry.IndexOf(pd.JOBSTATUS.jobinfo1.JobId)) || 0 <= arryCancel.IndexOf(pd.JOBSTATUS.jobinfo1.JobId)))
                        {
                            // Resend for print job.
                            if (0 == string.Compare("startdocpost", pd.JOBSTATUS.@event, true))
                            {
                                srcfilepath = pd.JOBSTATUS.documentpath;

                                // Copies the document into the data folder, keeping its file name,
                                // and points the event at the copy so replay does not need the
                                // printer work folder. An existing copy is reused.
                                destfilepath = string.Format(@"{0}\{1}", CommonPath.DataPath(), Path.GetFileName(pd.JOBSTATUS.documentpath));
                                if (!File.Exists(destfilepath))
                                {
                                    File.Copy(pd.JOBSTATUS.documentpath, destfilepath);
                                }
                                _savefileary.Add(destfilepath);
                                pd.JOBSTATUS.documentpath = destfilepath;

                                if (!String.IsNullOrEmpty(pd.JOBSTATUS.jobptpath))
                                {
                                    destfilepath = string.Format(@"{0}\{1}", CommonPath.DataPath(), Path.GetFileName(pd.JOBSTATUS.jobptpath));
                                    if (!File.Exists(destfilepath))
                                    {
                                        File.Copy(pd.JOBSTATUS.jobptpath, destfilepath);
                                    }
                                    _savefileary.Add(destfilepath);
                                    pd.JOBSTATUS.jobptpath = destfilepath;
                                }
                                else
                                {
                                    Logger.DebugLogger("jobptpath is null.");
                                }

                                // Also copies every file in the source folder whose name starts
                                // with the document's base name; the copies go into the keep set
                                // but do not change the event.
                                string[] filelist = Directory.GetFiles(Path.GetDirectoryName(srcfilepath), string.Format("{0}*", Path.GetFileNameWithoutExtension(srcfilepath)));
                                foreach (string file in filelist)
                                {
                                    destfilepath = string.Format(@"{0}\{1}", CommonPath.DataPath(), Path.GetFileName(file));
                                    if (!File.Exists(destfilepath))
                                    {
                                        File.Copy(file, destfilepath);
                                    }
                                    _savefileary.Add(destfilepath);
                                }
                            }
                            // Resend for page data.
                            else if (0 == string.Compare("endpage", pd.JOBSTATUS.@event, true))
                            {
                                // Page events keep their page file and page ticket the same way.
                                destfilepath = string.Format(@"{0}\{1}", CommonPath.DataPath(), Path.GetFileName(pd.JOBSTATUS.pagepath));
                                if (!File.Exists(destfilepath))
                                {
                                    File.Copy(pd.JOBSTATUS.pagepath, destfilepath);
                                }
                                _savefileary.Add(destfilepath);
                                pd.JOBSTATUS.pagepath = destfilepath;

                                if (!String.IsNullOrEmpty(pd.JOBSTATUS.pageptpath))
                                {
                                    destfilepath = string.Format(@"{0}\{1}", CommonPath.DataPath(), Path.GetFileName(pd.JOBSTATUS.pageptpath));
                                    if (!File.Exists(destfilepath))
                                    {
                                        File.Copy(pd.JOBSTATUS.pageptpath, destfilepath);
                                    }
                                    _savefileary.Add(destfilepath);
                                    pd.JOBSTATUS.pageptpath = destfilepath;
                                }
                                else
                                {
                                    Logger.DebugLogger("pageptpath is null.");
                                }
                            }

                            // To save the object.
                            if (true == pd.WriteObject())
                            {
                                // Wrote the list file.
                                sw.WriteLine(pd.FileName);
                                // The object file goes into the keep set so OnStop does not delete
                                // it before the next OnStart reads it.
                                _savefileary.Add(pd.FileName);
                            }
                        }
                    }
                    sw.Close();
                }

            }
            catch (Exception e)
            {
                // An exception ends saving for this user; entries written before it stay in the
                // list.
                Logger.ErrorLogger(e.ToString());
            }
        }
    }

    /// <summary>
    /// Body of an agent's receiver thread: reads its mailslot and passes each message to the
    /// PrintDataAgent until it is stopped.
    /// </summary>
    internal class PrintDataReceiver
    {
        ManualResetEvent _doneReceiverEvent;
        MailSlotReader _mailslot = new MailSlotReader();
        string _mailslotname;
        PrintDataAgent _printdataagent;
        /// <summary>
        /// Loop flag, cleared by StopPluginThread from another thread or by a "stop_service"
        /// message.
        /// </summary>
        bool _bLoop;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mailslotname">Mailslot name</param>
        public PrintDataReceiver(string mailslotname, ManualResetEvent doneEvent, PrintDataAgent plugininfo)
        {
            _bLoop = true;
            _mailslotname = mailslotname;
            _doneReceiverEvent = doneEvent;
            _printdataagent = plugininfo;
        }

        /// <summary>
        /// Start receiving.
        /// </summary>
        public void StartPluginThread()
        {
            try
            {
                // If the mailslot cannot be created, the thread skips both loops but still signals
                // completion.
                if (_mailslot.Create(_mailslotname))
                {
                    // Blocks until the agent has replayed saved data; it logs each 20 s timeout
                    // and gives up waiting once stopped.
                    while (!(_printdataagent._doneRestartEvents.WaitOne(20000)))
                    {
                        Logger.DebugLogger(string.Format("Timeout _doneRestartEvents. [{0}]", _mailslotname));

                        if (!_bLoop)
                        {
                            break;
                        }
                    }

                    // Polls the mailslot with a 50 ms pause between reads.
                    while (_bLoop)
                    {
                        ReceiveData();
                        Thread.Sleep(50);
                    }
                }
                // The done event is set only after the mailslot is closed, so Delete's wait covers
                // the close.
                _mailslot.Close();
                _doneReceiverEvent.Set();
            }
            catch (ObjectDisposedException e)
            {
                Logger.ErrorLogger("StartPluginThread() : " + e.ToString());
            }
            catch (AbandonedMutexException e)
            {
                Logger.ErrorLogger("StartPluginThread() : " + e.ToString());
            }
            catch (InvalidOperationException e)
            {
                Logger.ErrorLogger("StartPluginThread() : " + e.ToString());
            }
            catch (ArgumentOutOfRangeException e)
            {
                Logger.ErrorLogger("StartPluginThread() : " + e.ToString());
            }
            catch (Exception e)
            {
                Logger.ErrorLogger("StartPluginThread() : " + e.ToString());
            }
        }

        /// <summary>
        /// Device End of thread completion.
        /// </summary>
        public void StopPluginThread()
        {
            // Takes effect at the next check of the loop, within one read and a 50 ms sleep.
            _bLoop = false;
        }

        /// <summary>
        /// To receive print data.
        /// </summary>
        private void ReceiveData()
        {
            // An empty string means no message was waiting.
            string cmdstr = _mailslot.Read();

            // Any non-empty message is either the stop command or a print event.
            if (0 < cmdstr.Length)
            {
                // コマンド受信
                if (0 == string.Compare(cmdstr, "stop_service", true))
                {
                    // The stop command matches without regard to case and is not forwarded to the
                    // agent.
                    _bLoop = false;
                    Logger.DebugLogger("Compare");
                    return;
                }

                // Runs on this receiver thread, so parsing and queuing happen here.
                _printdataagent.AddPrintData(cmdstr);
            }
        }
    }
}

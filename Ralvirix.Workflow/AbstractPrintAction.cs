using System;
using System.IO;
using System.Printing;
using System.Threading;
using Ralvirix.Pslib.PrintUtil;
using Ralvirix.Pslib.Data;
using Ralvirix.Pslib.Output;
using Ralvirix.Pslib.Ptpc.RalvirixFeature;
using System.Collections.Generic;
using Ralvirix.Pslib.Util;
using Ralvirix.Pslib.Util.WebClient;
using System.Linq;

namespace Ralvirix.ClientPortal.Workflow
{
    /// <summary>
	/// Abstract Class of Action Part.
	/// </summary>
	public abstract class AbstractPrintAction : ActionPart
    {
        // Printer Kind
        private enum PrinterKind
        {
            Basic,
            SupportDriver,
            Other
        };

        // Job print log message field
        private static readonly string PRINTSETTING_MESSAGE_FORMAT = "{0};{1};{2};{3};{4}";
        // Job print log message (valid)
        private static readonly string PRINTSETTING_MESSAGE_ON = "1";
        // Job print log message (invalid)
        private static readonly string PRINTSETTING_MESSAGE_OFF = "0";

        // Basic Driver(Color)
        private static readonly string BASIC_DRIVER_COLOR = "richcpui";

        // Interval
        private static int JOBTRACKING_INTERVAL = 5;   // secs
        // Time out
        private static int JOBTRACKING_TIMEOUT = 60;   // secs

        /// <summary>
        /// Name of printer to output
        /// </summary>
        public string PrinterName { get; set; }
        /// <summary>
        /// PrintTIcket to use explicitly, this takes over settings of PrintTIcket of each job.
        /// </summary>
        public string SpecifiedPrintTicket
        {
            get;
            set;
        }
        public bool TrackingJob
        {
            get;
            set;
        }
        public bool OutputPrintLog
        {
            get;
            set;
        }

        /// <summary>
        /// Signalled by NotifyJobID and waited on by the tracking thread. Because it auto-resets, a
        /// Set that happens before the WaitOne still releases exactly one wait.
        /// </summary>
        private AutoResetEvent _autoResetEvent = new AutoResetEvent(false);
        private volatile string _trackId;
        /// <summary>
        /// -1 means no job ID has arrived yet. It is volatile because the print callback writes it
        /// and the tracking thread reads it.
        /// </summary>
        private volatile int _jobId = -1;

		/// <summary>
		/// Abstract Class of Action Part.							
		/// </summary>	
        protected AbstractPrintAction()
            : base()
        {
        }

        /// <summary>
        /// Prepare nedeed values, object, and so on. Throw exception if something goes wrong.
        /// (this method is called only in a Action Manager Thread)
        /// </summary>
        /// <returns>true:succeeded false:failed</returns>
        /// <exception cref="System.InvalidOperationException">Preparation failed.</exception>
        public abstract override bool Prepare();

        /// <summary>
        /// Processing to do just before an action . Throw exception if something goes wrong.
        /// (this method is called only in an Action-specific Thread)
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Initialization failed.</exception>
        public abstract override bool Initialize();

        /// <summary>
        /// Processing to do after an action. Throw exception if something goes wrong.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Closing failed.</exception>
        public override void Close()
        {
            // After this the event is disposed, so a late Set in NotifyJobID throws, and that
            // exception is swallowed there.
            _autoResetEvent.Close();

            //To avoid exception of Garbage Collector
            GC.Collect();
        }

        /// <summary>
        /// Processing to perform some action.
        /// </summary>
        public abstract override void Execute();

        /// <summary>
        /// Spool XPS DATA
        /// </summary>
        /// <param name="printerName">Name of printer to output</param>
        protected void Print(string printerName)
        {
            // The document name comes from _jobInfo, so this blocks without a timeout until a job
            // has been added.
            if (_jobInfo == null)
            {
                Logger.Debug("Waiting for job addition...");
                _autoEventAddJob.WaitOne();
                Logger.Debug("Job added.");
            }
            Print(printerName, _jobInfo.DocumentName);
        }

        /// <summary>
        /// Spool XPS DATA
        /// </summary>
        /// <param name="printerName">Name of printer to output</param>
        /// <param name="jobName">Job name</param>
        protected void Print(string printerName, string jobName)
        {
            Logger.Debug("--Print Start--");

            if (_jobInfo == null)
            {
                Logger.Debug("Waiting for job addition...");
                _autoEventAddJob.WaitOne();
                Logger.Debug("Job added.");
            }

            // Only XpsPrinterDotNet is disposed. Every exit path below keeps the osCheck guard
            // around the cast.
            bool osCheck = Ralvirix.Pslib.Util.Util.OSChecker.IsWinXPOR2003();
            IXpsPrinter xpsPrinter;
            if (osCheck)
            {
                xpsPrinter = new XpsPrinterDotNet();
            }
            else
            {
                xpsPrinter = new XpsPrinterWin32();
            }

            xpsPrinter.Merge = false;
            xpsPrinter.FileName = _jobInfo.InputFileName;
            xpsPrinter.PrinterName = printerName;

            // Set print ticket
            bool isPrintTicketChanged = false;
            // This must be set before PreparePrintTicket, which uses it to choose the Ralvirix or
            // the public ticket key.
            IsRalvirixFeaturePrintTicket = WholePrintCapabilities.IsSupportRalvirixFeaturePTPC(printerName);
            PrintTicket pt = PreparePrintTicket(printerName, ref isPrintTicketChanged);
            // PreparePrintTicket may wait for the job end and return null on cancel, so
            // cancellation is checked before pt is used.
            if (_jobCancel)
            {
                if (osCheck)
                {
                    ((XpsPrinterDotNet)xpsPrinter).Dispose();
                }
                return;
            }

            // On XP/2003 the ticket is attached to the printer object. Elsewhere it is written
            // into the XPS file itself, which first waits for the job end and can therefore see a
            // cancel.
            if (isPrintTicketChanged)
            {
                if (osCheck)
                {
                    ((XpsPrinterDotNet)xpsPrinter).JobPT = pt;
                }
                else
                {
                    setPrintTicketToXPS(_jobInfo.InputFileName, pt);
                    if (_jobCancel)
                    {
                        return;
                    }
                }
            }

            xpsPrinter.JobName = jobName;

            // The start time is taken before the wait for the job end, so the stored start
            // includes the spooling wait. Both times are UTC.
            DateTime startTime = DateTime.UtcNow;
            DateTime endTime;

            JobTrackigThreadParams jobTrackigThreadParams;
            Thread jobTrackingThread = null;

            // The job ID callback and the tracking thread are set up before Print, so the ID
            // reported during printing reaches the waiting thread.
            if (TrackingJob)
            {
                // send device app usage log
                SendUsageLog_JobTracking();

                // register a notification for job tracking id
                xpsPrinter.NotifyJobIdDelegate =
                    new NotifyJobIdDelegate(NotifyJobID);

                // Start a thread of job tracking.
                jobTrackigThreadParams = new JobTrackigThreadParams(printerName);
                jobTrackingThread = new Thread(new ParameterizedThreadStart(StartJobTrackingThread));
                jobTrackingThread.Name = "StartJobTrackingThread";
                jobTrackingThread.SetApartmentState(ApartmentState.STA);
                jobTrackingThread.Start(jobTrackigThreadParams);
            }

            // Printing needs the complete input file, so it waits for the spooler to signal the
            // job end.
            if (!_jobEnd)
            {
                Logger.Debug("Wait for job end...");
                _autoEventEndJob.WaitOne();
                Logger.Debug("Job end");
            }

            // On a cancel after the job end, no usage logs are sent and no times are stored.
            if (_jobCancel)
            {
                Logger.Debug("Job cancel");
                if (jobTrackingThread != null)
                {
                    jobTrackingThread.Abort();
                }
                if (osCheck)
                {
                    ((XpsPrinterDotNet)xpsPrinter).Dispose();
                }
                return;
            }

            // send device app usage log
            if (IsRalvirixFeaturePrintTicket)
            {
                SendUsageLog_PrintSetting(pt);
            }

            // send device app usage log
            SendUsageLog_PrinterDriver(printerName, IsRalvirixFeaturePrintTicket);

            // On a print failure, tracking is stopped and the printer disposed before the
            // exception is rethrown, so the workflow is canceled and no times are recorded.
            try
            {
                // Printing 
                xpsPrinter.Print();
            }
            catch (XpsPrintException e)
            {
                Logger.Error(e.Message);
                Logger.Info("The workflow will be canceled.");
                if (jobTrackingThread != null)
                {
                    jobTrackingThread.Abort();
                }
                if (osCheck)
                {
                    ((XpsPrinterDotNet)xpsPrinter).Dispose();
                }
                throw;
            }

            // Existing entries are overwritten, so later actions see the times of this print.
            endTime = DateTime.UtcNow;
            if (_jobInfo.ExtentionInfoCollection.ContainsKey(ExtentionInfoConsts.START_TIME))
            {
                _jobInfo.ExtentionInfoCollection[ExtentionInfoConsts.START_TIME] = startTime;
            }
            else
            {
                _jobInfo.ExtentionInfoCollection.Add(ExtentionInfoConsts.START_TIME, startTime);
            }

            if (_jobInfo.ExtentionInfoCollection.ContainsKey(ExtentionInfoConsts.END_TIME))
            {
                _jobInfo.ExtentionInfoCollection[ExtentionInfoConsts.END_TIME] = endTime;
            }
            else
            {
                _jobInfo.ExtentionInfoCollection.Add(ExtentionInfoConsts.END_TIME, endTime);
            }

            // send device app usage log
            SendUsageLog_Print();

            // A print log is only written when both OutputPrintLog is set and the printer supports
            // the Ralvirix feature ticket.
            if (OutputPrintLog)
            {
                if (IsRalvirixFeaturePrintTicket)
                {
                    Logger.Info("Output print log.");
                    OutputPrintlog(pt, printerName);
                }
            }

            if (osCheck)
            {
                ((XpsPrinterDotNet)xpsPrinter).Dispose();
            }

            Logger.Debug("--End--");
        }

        /// <summary>
        /// Does the printer created by the printerName support to have TrackID?
        /// </summary>
        /// <param name="printerName">printername</param>
        /// <returns>True: support, False: not</returns>
        private bool IsSupportTrackId(string printerName)
        {
            using (var capa = new WholePrintCapabilities(printerName))
            {
                if (capa.IsSupportedTrackID)
                {
                    Logger.Debug("The selected printer \"" + printerName + "\" is support putting TrackID.");
                    return true;
                }
                else
                {
                    Logger.Debug("Cannot track job because the selected printer \"" + printerName + "\" is not support putting TrackID.");
                    return false;
                }
            }
        }

        /// <summary>
        /// plib NotifyJobIDDelegate
        /// </summary>
        /// <param name="jobId">jobID</param>
        public void NotifyJobID(int jobId)
        {
            Logger.Debug(string.Format("Received JobID [{0}]", jobId));

            // The ID is stored before Set, so the woken thread reads the new value.
            _jobId = jobId;
            try
            {
                _autoResetEvent.Set();
            }
            catch
            {
                //Thread may not exsit
            }
        }

        /// <summary>
        /// Thread function of job tracking.
        /// </summary>
        /// <param name="o">Thread parameter</param>
        private void StartJobTrackingThread(object o)
        {
            // Waits only once. If no ID is ever notified, this blocks until the event is set or
            // the thread is aborted.
            try
            {
                // if job id is not set yet, wait.
                if (_jobId == -1)
                {
                    Logger.Debug("Wait for JobID creation...");
                    _autoResetEvent.WaitOne();
                    if (_jobId == -1)
                    {
                        Logger.Info("job id is not set.");
                    }
                    else
                    {
                        Logger.Debug(string.Format("JobID created [{0}]", _jobId));
                    }
                }

                JobTrackigThreadParams threadParams = (JobTrackigThreadParams)o;

                string printerName = threadParams.pritnerName;

                string hostAddress = PrintSpoolerAPIAccessor.GetHostAddress(printerName);

                // Tracking proceeds with either identifier. With only a TrackID, JobTracker
                // receives "-1" as the job ID.
                if (_jobId == -1 && string.IsNullOrEmpty(_trackId))
                {
                    Logger.Info("Cannot track job because both JobID and TrackID are nothing.");
                    return;
                }

                // Start Job Tracking
                Logger.Debug("Call JobTracker.Start.");
                try
                {
                    // Polls every 5 seconds and gives up after 60 seconds. A start failure is only
                    // logged, so tracking never fails the print.
                    JobTracker.Start(_jobId.ToString(), _trackId, hostAddress, printerName, _jobInfo.DocumentName, JOBTRACKING_INTERVAL, JOBTRACKING_TIMEOUT, "public");
                }
                catch (Exception ex)
                {
                    Logger.Info("Failed JobTracker.Start. " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("Exception occurred. " + ex.Message + "\r\n" + ex.StackTrace);
                throw;
            }
        }


        // *** Send Device App Usage Log Method Start ***

        /// <summary>
        /// Device App Usage Log of JobTracking
        /// </summary>
        protected virtual void SendUsageLog_JobTracking()
        {
            // Usage log failures are swallowed so that logging never interrupts printing.
            try
            {
                // send device app usage log
                UsageLoggerNotifier.Write(UsageLoggerFunction.DeviceFunctionARCPC, null, 0L);

            }
            catch
            {
            }
        }

        /// <summary>
        /// Device App Usage Log of Print
        /// </summary>
        protected virtual void SendUsageLog_Print()
        {
            try
            {
                // send device app usage log
                UsageLoggerNotifier.Write(UsageLoggerFunction.Print, null, 0L);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Device App Usage Log of PrinterDriver
        /// </summary>
        /// <param name="printerName">printer name</param>
        /// <param name="isSupportPTPC">printer support Print Ticket Plus Code</param>
        protected virtual void SendUsageLog_PrinterDriver(string printerName, bool isSupportPTPC)
        {
            // The printer kind lookup sits outside the try, so only the send itself is guarded.
            PrinterKind printerKind = GetPrinterKind(printerName, isSupportPTPC);
            string message = GetPrinterDriverMessage(printerKind);
            try
            {
                // send device app usage log
                UsageLoggerNotifier.Write(UsageLoggerFunction.PrintDriver, message, 0L);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Get the message which is a source of Device App Usage Log
        /// </summary>
        /// <param name="kind">the printer kind</param>
        /// <returns>message</returns>
        private string GetPrinterDriverMessage(PrinterKind kind)
        {
            // The logged code is "0" for the basic color driver, "1" for a driver with feature
            // ticket support and "2" for anything else.
            if (kind == PrinterKind.Basic)
            {
                return "0";
            }
            else if (kind == PrinterKind.SupportDriver)
            {
                return "1";
            }
            return "2";
        }

        /// <summary>
        /// Get the printer kind
        /// </summary>
        /// <param name="printerName">printer name</param>
        /// <param name="isSupportPTPC">printer support Print Ticket Plus Code</param>
        /// <returns></returns>
        private PrinterKind GetPrinterKind(string printerName, bool isSupportPTPC)
        {
            // get the printer ppd file name
            string ppdName = Ralvirix.Pslib.PrintUtil.PrintSpoolerAPIAccessor.GetDriverConfigFileName(printerName);

            // ppd file name is not set
            if (string.IsNullOrEmpty(ppdName))
            {
                // An empty driver config name counts as Other even when the feature ticket is
                // supported. The name is lowercased before comparing, so its casing does not
                // matter.
                return PrinterKind.Other;
            }

            // lower string to compare
            ppdName = ppdName.ToLower();

            // is basic driver color
            if (ppdName == BASIC_DRIVER_COLOR)
            {
                return PrinterKind.Basic;
            }
            else if (isSupportPTPC)
            {
                // SupportDriver
                return PrinterKind.SupportDriver;
            }

            return PrinterKind.Other;
        }

        /// <summary>
        /// Device App Usage Log of PrintSetting
        /// </summary>
        /// <param name="pt">PrintTicket</param>
        protected virtual void SendUsageLog_PrintSetting(PrintTicket pt)
        {
            // create message to send device app usage log        
            if (pt != null)
            {
                // Each flag is "1" for on and "0" for off. Unknown counts as off for duplex,
                // booklet and staple.
                using (WholePrintTicket ticket = new WholePrintTicket(pt.GetXmlStream()))
                {
                    //　color mode
                    string colorMode = ((ticket.OutputColor == System.Printing.OutputColor.Color) ?
                        PRINTSETTING_MESSAGE_ON : PRINTSETTING_MESSAGE_OFF);
                    // 2-sided print
                    string duplexMode =
                        ((ticket.JobDuplexAllDocumentsDirection == JobDuplexAllDocumentsDirection.Unknown)
                        || (ticket.JobDuplexAllDocumentsDirection == JobDuplexAllDocumentsDirection.Off)) ?
                        PRINTSETTING_MESSAGE_OFF : PRINTSETTING_MESSAGE_ON;
                    // booklet print 
                    string bookletMode =
                        ((ticket.JobBooklet.Booklet == JobBooklet.Unknown)
                        || (ticket.JobBooklet.Booklet == JobBooklet.Off)) ?
                        PRINTSETTING_MESSAGE_OFF : PRINTSETTING_MESSAGE_ON;
                    // N-up print (one = invalid, others = valid)
                    int? pagePerSheet = ticket.JobNUpAllDocumentsContiguously.PagesPerSheet;
                    // A missing N-up value is treated as 1 page per sheet, which means off.
                    if (pagePerSheet == null)
                    {
                        pagePerSheet = 1;
                    }
                    string nUpMode =
                        (pagePerSheet == 1) ?
                        PRINTSETTING_MESSAGE_OFF : PRINTSETTING_MESSAGE_ON;

                    // staple
                    string stapleMode =
                        ((ticket.JobStapleAllDocuments == JobStapleAllDocuments.Unknown)
                        || (ticket.JobStapleAllDocuments == JobStapleAllDocuments.None)) ?
                        PRINTSETTING_MESSAGE_OFF : PRINTSETTING_MESSAGE_ON;
                    // create message string
                    string message = string.Format(PRINTSETTING_MESSAGE_FORMAT,
                        colorMode, duplexMode, bookletMode, nUpMode, stapleMode);

                    // send device app usage log
                    try
                    {
                        // The flags are ordered color;duplex;booklet;nup;staple. For example,
                        // color with 2-up and nothing else gives "1;0;0;1;0".
                        UsageLoggerNotifier.Write(UsageLoggerFunction.PrintSetting, message, 0L);
                    }
                    catch (Exception e)
                    {
                        Logger.Info(e.Message);
                    }
                }
            }
        }

        // *** Send Device App Usage Log method end ***

        /// <summary>
        /// Output print log.
        /// </summary>
        /// <param name="pt">PrintTicket</param>
        /// <param name="printerName">printer name</param>
        private void OutputPrintlog(PrintTicket pt, string printerName)
        {
            // The log is skipped unless a JOB_INFO_1 entry exists and carries a non-empty user
            // name.
            PrintLogParameters parameters = new PrintLogParameters();
            // Set job name and user name
            try
            {
                // A missing JOB_INFO_1 entry is expected to raise KeyNotFoundException, which
                // skips the log.
                Ralvirix.Pslib.Util.JOB_INFO_1 jobInfo1 =
                    (Ralvirix.Pslib.Util.JOB_INFO_1)_jobInfo.ExtentionInfoCollection[ExtentionInfoConsts.JOB_INFO_1];

                parameters.JobName = jobInfo1.pDocument;
                parameters.UserName = jobInfo1.pUserName;
            }
            catch (KeyNotFoundException)
            {
                Logger.Info("Print log was not send because job name and user name is not able to get.");
                return;
            }

            if (string.IsNullOrEmpty(parameters.UserName))
            {
                Logger.Info("Print log was not send because user name is not able to get.");
                return;
            }

            // Set pageCount
            parameters.PageCount = (_preparedPageNumber > 0) ? _preparedPageNumber.ToString() : "";

            if (pt != null)
            {
                using (WholePrintTicket ticket = new WholePrintTicket(pt.GetXmlStream()))
                {
                    // Set copies
                    parameters.Copies = ticket.CopyCount == null ? "1" : ticket.CopyCount.ToString();

                    // Set color mode
                    parameters.Color =
                        ((ticket.OutputColor == System.Printing.OutputColor.Color) ?
                        "1" : "0");

                    // Set duplex mode
                    parameters.Duplex =
                        ((ticket.JobDuplexAllDocumentsDirection == JobDuplexAllDocumentsDirection.Unknown)
                        || (ticket.JobDuplexAllDocumentsDirection == JobDuplexAllDocumentsDirection.Off)) ?
                         "0" : "1";

                    // set N-up mode
                    int? pagePerSheet = ticket.JobNUpAllDocumentsContiguously.PagesPerSheet;
                    if (pagePerSheet == null)
                    {
                        pagePerSheet = 1;
                    }
                    // Unlike the usage log flag, this carries the count itself. For example, 4-up
                    // gives "4", while 1-up gives "0".
                    parameters.NUp = (pagePerSheet == 1) ? "0" : pagePerSheet.ToString();

                    // set paper count
                    string docFile = _jobInfo.InputFileName;
                    int paperCount = PrintUtil.GetTotalPaperCountForRalvirixPT(docFile, printerName, ticket, null, default(List<int>), default(int?));
                    // A paper count of zero or below is logged as an empty string.
                    parameters.PaperCount = (paperCount > 0) ? paperCount.ToString() : parameters.PaperCount = "";
                }
            }

            // set printerName
            parameters.PrinterName = (printerName == null) ? "" : printerName;

            // output print optrion
            try
            {
                // A send failure is only logged, so the print has already completed regardless.
                PrintLoggerNotifier.Write(parameters);
            }
            catch (Exception e)
            {
                Logger.Info(e.Message);
            }
        }

        /// <summary>
        /// Output Log PSLib
        /// </summary>
        /// <param name="xpsPrinter"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        private void OutputLog(IXpsPrinter xpsPrinter, DateTime startTime, DateTime endTime)
        {
            string xpsDocument = _jobInfo.InputFileName;
            List<string> src = new List<string>();
            string printerName = xpsPrinter.PrinterName;
            int maxLogFileCount = 10;

            PrintTicket finalPt = xpsPrinter.PrintTicket;	// final print ticket

            MemoryStream xpsTicket = finalPt.GetXmlStream();

            Log errorLog = new Log(startTime, endTime, xpsTicket, printerName, maxLogFileCount);
            errorLog.CreateLog();

            xpsTicket.Close();

            // Entries that are already present are kept, so the first log file names stay
            // recorded.
            if (!_jobInfo.ExtentionInfoCollection.ContainsKey(ExtentionInfoConsts.PSLIB_FULL_LOG_FILE_NAME))
            {
                _jobInfo.ExtentionInfoCollection.Add(ExtentionInfoConsts.PSLIB_FULL_LOG_FILE_NAME, errorLog.FullLogFileName);
            }
            if (!_jobInfo.ExtentionInfoCollection.ContainsKey(ExtentionInfoConsts.PSLIB_FULL_PT_FILE_NAME))
            {
                _jobInfo.ExtentionInfoCollection.Add(ExtentionInfoConsts.PSLIB_FULL_PT_FILE_NAME, errorLog.FullPTFileName);
            }
        }

        private string SelectPrinter()
        {
            // An OUTPUT entry in the job's extension info overrides PrinterName.
            if (_jobInfo.ExtentionInfoCollection.ContainsKey(ExtentionInfoConsts.OUTPUT))
            {
                // return override printer
                return (string)_jobInfo.ExtentionInfoCollection[ExtentionInfoConsts.OUTPUT];
            }
            else
            {
                // return printer name
                return PrinterName;
            }
        }

        /// <summary>
        /// Prepare PrintTicket
        /// </summary>
        /// <param name="printerName">printerName</param>
        /// <param name="isChanged">
        /// return true. (for compatibility to Bundle)Force to change.
        /// </param>
        /// <returns></returns>
        private PrintTicket PreparePrintTicket(string printerName, ref bool isChanged)
        {
            // Create  PrintTicket
            PrintTicket pt = null;

            // a. options > workflow > PrintTicketFile
            string printTicektPath = GetPrintTicketPath();
            // Ticket sources in priority order: the option file, then the job's extension info,
            // then the XPS document. A missing file only logs an error and falls through, but
            // isChanged is still set.
            if (!string.IsNullOrEmpty(printTicektPath))
            {
                if (File.Exists(printTicektPath))
                {
                    using (MemoryStream stream = new MemoryStream())
                    {
                        try
                        {
                            byte[] bytes = File.ReadAllBytes(printTicektPath);
                            stream.Write(bytes, 0, bytes.Length);
                            stream.Seek(0, SeekOrigin.Begin);
                            pt = new PrintTicket(stream);
                        }
                        catch (Exception)
                        {
                            // An unreadable file returns null with no fallback and leaves
                            // isChanged false.
                            Logger.Error(
                                "The PrintTicket file as defined in " +
                                    "rule definition file of print option cannot read."
                            );
                            // exit yourself.
                            return null;
                        }
                    }
                }
                else
                {
                    Logger.Error(
                        "The PrintTicket file defined in " +
                            "rule definition file of print option does not exsit."
                    );
                }
                // for compatibility to Bundle Force to change
                isChanged = true;
            }

            // Which key is read depends on IsRalvirixFeaturePrintTicket, and the entry is only
            // used if it holds a PrintTicket.
            if (pt == null)
            {
                // b. WDS ExtensionInfo (sent from WDC)
                if (IsRalvirixFeaturePrintTicket &&
                    _jobInfo.ExtentionInfoCollection.ContainsKey(ExtentionInfoConsts.RALVIRIX_PRINT_TICKET) &&
                    _jobInfo.ExtentionInfoCollection[ExtentionInfoConsts.RALVIRIX_PRINT_TICKET] is PrintTicket)
                {
                    pt = (PrintTicket)_jobInfo.ExtentionInfoCollection[ExtentionInfoConsts.RALVIRIX_PRINT_TICKET];
                    // for compatibility to Bundle Force to change
                    isChanged = true;
                }
                else if (!IsRalvirixFeaturePrintTicket &&
                    _jobInfo.ExtentionInfoCollection.ContainsKey(ExtentionInfoConsts.PUBLIC_PRINT_TICKET) &&
                    _jobInfo.ExtentionInfoCollection[ExtentionInfoConsts.PUBLIC_PRINT_TICKET] is PrintTicket)
                {
                    pt = (PrintTicket)_jobInfo.ExtentionInfoCollection[ExtentionInfoConsts.PUBLIC_PRINT_TICKET];
                    // for compatibility to Bundle Force to change
                    isChanged = true;
                }
            }

            if (pt == null)
            {
                // The ticket is read from the XPS file, so the file must be complete first.
                if (!_jobEnd)
                {
                    Logger.Debug("Wait for job end...");
                    _autoEventEndJob.WaitOne();
                    Logger.Debug("Job end");
                }

                if (_jobCancel)
                {
                    Logger.Debug("Job cancel");
                    return null;
                }

                // c. XPS Document
                try
                {
                    pt = XpsData.GetPrintTicket(this.JobInfo.InputFileName);
                    // for compatibility to Bundle Force to change
                    isChanged = true;
                }
                catch (XpsDataException)
                {
                    // On failure pt stays null, which skips the merge and the extension info
                    // update below.
                    Logger.Error("Get PrintTicket from XPSDocument is failed.");
                }
            }

            if (pt != null && pt != null)
            {
                // Tracking
                if (IsSupportTrackId(printerName))
                {
                    using (WholePrintTicket wpt = new WholePrintTicket(pt.GetXmlStream()))
                    {
                        // A TrackID is only generated when the ticket has none. If one already
                        // exists, _trackId stays null and tracking relies on the job ID.
                        if (string.IsNullOrEmpty(wpt.JobTrackID))
                        {
                            _trackId = TrackIDCreator.CreateTrackID();
                            wpt.JobTrackID = _trackId;
                            pt = new PrintTicket(wpt.GetXmlStream());

                            // for compatibility to Bundle Force to change
                            isChanged = true;
                        }
                    }
                }
                // The merge runs after the TrackID is inserted, so the merged ticket is the one
                // stored and returned.
                pt = PrintUtil.MergeAndValidate(printerName, pt);

                // update extension info.
                string key;
                if (IsRalvirixFeaturePrintTicket)
                    key = ExtentionInfoConsts.RALVIRIX_PRINT_TICKET;
                else
                    key = ExtentionInfoConsts.PUBLIC_PRINT_TICKET;

                // The final ticket is stored under the key matching the feature support, so later
                // actions read the merged version.
                _jobInfo.ExtentionInfoCollection[key] = pt;
            }
            return pt;
        }

        /// <summary>
        /// Update the xpsDocument pages from print ticket
        /// </summary>
        /// <param name="xpsDocument">xps document</param>
        /// <param name="printTicket">print ticket, set to null to reset to default values</param>
        private void setPrintTicketToXPS(string xpsDocument, PrintTicket printTicket)
        {
            // Update print ticket (at the time of this coding,
            // PrintTicket is not sent by Spool API in Win XP.)
            // However, PrintTicket is not always sent in Win 7 and other OS.

            if (!_jobEnd)
            {
                Logger.Debug("Wait for job end...");
                _autoEventEndJob.WaitOne();
                Logger.Debug("Job end");
            }

            if (_jobCancel)
            {
                Logger.Debug("Job cancel");
                return;
            }

            XpsData.ChangeXpsFile(_jobInfo.InputFileName, new List<int>(), printTicket, false);
        }

        /// <summary>
        /// Get the file path of PrintTicket
        /// from the follwing info source.
        /// 
        /// a. options > workflow > PrintTicketFile
        /// 
        /// </summary>
        /// <returns></returns>
        private string GetPrintTicketPath()
        {
            // a
            if (SpecifiedPrintTicket != null)
            {
                string ticket = SpecifiedPrintTicket;
                // A bare file name is resolved against the option file's folder. For example,
                // "a.xml" with C:\opt\rule.xml gives C:\opt\a.xml. A path that contains a
                // directory, such as "sub\a.xml", is used as given.
                if (string.IsNullOrEmpty(System.IO.Path.GetDirectoryName(ticket)))
                {
                    ticket = System.IO.Path.GetDirectoryName(OptionFilePath) + @"\" + ticket;
                }
                return ticket;
            }
            return null;
        }
        private bool IsRalvirixFeaturePrintTicket { get; set; }
    }

    #region Sub class

    /// <summary>
    /// class for StartJobTrackingThread().
    /// </summary>
    internal class JobTrackigThreadParams
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="printerName">print destination printer name</param>
        internal JobTrackigThreadParams(string printerName)
        {
            this.pritnerName = printerName;
        }

        /// <summary>
        /// printer name
        /// </summary>
        internal string pritnerName
        {
            get;
            set;
        }
    }

    // Constants of extension info.
    internal static class ExtentionInfoConsts
    {
        /// <summary>
        /// Job start time
        /// </summary>
        internal static readonly string START_TIME = "StartTime";
        /// <summary>
        /// Job end time
        /// </summary>
        internal static readonly string END_TIME = "EndTime";
        /// <summary>
        /// Log file name
        /// </summary>
        internal static readonly string PSLIB_FULL_LOG_FILE_NAME = "PSLibFullLogFileName";
        /// <summary>
        /// PT file name
        /// </summary>
        internal static readonly string PSLIB_FULL_PT_FILE_NAME = "PSLibFullPtFileName";
        /// <summary>
        /// Override printer
        /// </summary>
        internal static readonly string OUTPUT = "Output";
        /// <summary>
        /// print ticket + plus code
        /// </summary>
        internal static readonly string RALVIRIX_PRINT_TICKET = "RalvirixPrintTicket";
        /// <summary>
        /// print ticket
        /// </summary>
        internal static readonly string PUBLIC_PRINT_TICKET = "PublicPrintTicket";
        /// <summary>
        ///Job information
        /// </summary>
        internal static readonly string JOB_INFO_1 = "JobInfo1";
    }

    #endregion Sub class
}

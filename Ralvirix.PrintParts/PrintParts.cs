/*
 * Prints a spooled XPS job as a workflow action. Prepare or Initialize loads a PrintOption from an
 * XML option file. Execute then waits until a job is added and finished, picks the printer, builds
 * a print ticket, and hands the XPS file to an IXpsPrinter chosen by OS version. When the job
 * carries a roll-up document (bind job mode), its pages are saved into a merged XPS under a
 * bindjob folder, or handed straight to the .NET printer on XP/2003. With tracking enabled, a
 * separate STA thread waits on an AutoResetEvent for the spooler job ID reported through
 * NotifyJobID, then starts JobTracker; usage logs and an optional print log follow printing, and
 * Close deletes the merged file.
 */
using System;
using System.IO;
using System.Threading;
using System.Printing;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Configuration;

using Ralvirix.ClientPortal.Workflow;
using Ralvirix.PrintParts.Properties;
using Ralvirix.Pslib.Output;
using Ralvirix.Pslib.Util;
using Ralvirix.Pslib.Util.WebClient;
using Ralvirix.Pslib.Ptpc.RalvirixFeature;
using Ralvirix.Pslib.PrintUtil;
using Ralvirix.Pslib.Data;
using Ralvirix.Pslib.Data.RollUpDocument;

namespace Ralvirix.ClientPortal.PrintParts
{
    /// <summary>
    /// Holds per-job state shared between Execute and the tracking thread: _jobId and _trackId are
    /// written on one thread and read on the other, which is why both are volatile.
    /// </summary>
    public class PrintParts : ActionPart
    {
        /// <summary>
        /// Five semicolon-separated flags sent as the PrintSetting usage log, in the order color,
        /// duplex, booklet, N-up, staple; each slot is filled with the ON or OFF value below.
        /// </summary>
        private static readonly string PRINTSETTING_MESSAGE_FORMAT
                                 = "{0};{1};{2};{3};{4}";
        private static readonly string PRINTSETTING_MESSAGE_ON = "1";
        private static readonly string PRINTSETTING_MESSAGE_OFF = "0";
        /// <summary>
        /// Compared with the driver config file name after it is lowercased, so the spooler may
        /// report it in any case; a match classifies the printer as PrinterKind.Basic.
        /// </summary>
        private static readonly string BASIC_DRIVER_COLOR = "richcpui";

        /// <summary>
        /// Both values are passed unchanged to JobTracker.Start as its polling interval and
        /// timeout; the trailing comments give their units.
        /// </summary>
        private static int JOBTRACKING_INTERVAL = 5;  // second
        private static int JOBTRACKING_TIMEOUT = 60; // minute

        /// <summary>
        /// Path of the merged bind-job XPS written by SaveRollUpDocument; it stays null unless
        /// saving succeeds, and Close deletes the file it names.
        /// </summary>
        private string _mergedXPSDocument = null;
        
        /// <summary>
        /// Set by PreparePrintTicket only when the printer supports track IDs and the ticket had
        /// none; the tracking thread reads it as a second key besides the job ID.
        /// </summary>
        private volatile string _trackId = null;
        /// <summary>
        /// Signaled by NotifyJobID to wake the tracking thread once the job ID is known; being
        /// auto-reset, one Set releases exactly one WaitOne.
        /// </summary>
        private AutoResetEvent _autoResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// must be "-1" because "0" is a valid ID.
        /// </summary>
        private volatile int _jobId = -1;

        /// <summary>
        /// Filled by DeselializeOption; stays null when OptionFilePath is null or empty, because
        /// _Initialize then skips deserialization.
        /// </summary>
        public PrintOption Option { get; set; }

        /// <summary>
        /// Driver classes reported in the Driver usage log as "0", "1" and "2" by
        /// GetPrinterDriverMessage.
        /// </summary>
        private enum PrinterKind
        {
            Basic,
            SupportDriver,
            Other
        }


        /// <summary>
        /// Clears the whole bindjob folder left over from earlier runs before loading the options;
        /// Initialize loads the options without this cleanup.
        /// </summary>
        public override bool Prepare()
        {
            DeleteBindJobDir();
            return _Initialize();
        }

        public override bool Initialize()
        {
            return _Initialize();
        }

        /// <summary>
        /// Closes the job ID event before deleting the merged file; a later NotifyJobID call then
        /// fails in Set, which its empty catch absorbs.
        /// </summary>
        public override void Close()
        {
            _autoResetEvent.Close();
            DeleteBindFile();
            GC.Collect();
        }

        /// <summary>
        /// Runs the whole print on the calling thread. Each stage re-checks _jobCancel after
        /// anything that may wait for the job end, and returns before Print when the job was
        /// canceled.
        /// </summary>
        public override void Execute()
        {

            #region get option data
            Logger.Debug("--Print Start--");
            #endregion

            Thread trackingJobThread = null;
            try
            {
                #region wait a job
                // Blocks until a job has been added when none is present yet.
                if (_jobInfo == null)
                {
                    Logger.Debug("Waiting for job addition...");
                    _autoEventAddJob.WaitOne();
                    Logger.Debug("Job added.");
                }
                #endregion

                #region wait a job end
                // The input must be complete before its existence and print ticket are checked, so
                // the method also waits for the job end.
                if (! _jobEnd)
                {
                    Logger.Debug("Wait for job end...");
                    _autoEventEndJob.WaitOne();
                    Logger.Debug("Job end");
                }
                #endregion

                #region check whether the input data is exist or not.

                // A cancel seen after the job end stops here without printing and without
                // notifying the user.
                if ( _jobCancel )
                {
                    Logger.Debug("Job cancel");
                    return;
                }
                
                // Missing input (no file on disk, or a bind job with no page tickets) is reported
                // to the user with the document name formatted into the canceled-job resource
                // string.
                if (!IsFileCreated())
                {
                    // Remind user of error
                    NotifyErrorMessage(
                            _jobInfo.DocumentName,
                            Resources.String_JobCanceled
                            );
                    Logger.Error("Job aborted. The job has no page contents.");
                    return;
                }

                #endregion

                #region create IXPSPrinter instance & set UserData/JobCancel Event         
                IXpsPrinter xpsPrinter;
                // XP and Server 2003 use the .NET printer class and later systems the Win32 one;
                // the branches below cast to XpsPrinterDotNet for members only that class has.
                bool isOSWinXPOR2003 = Ralvirix.Pslib.Util.Util.OSChecker.IsWinXPOR2003();
                
                if ( isOSWinXPOR2003 )
                {
                    xpsPrinter = new XpsPrinterDotNet();
                } else {
                    xpsPrinter = new XpsPrinterWin32();
                }
                xpsPrinter.Merge = false;

                string printerName = SelectPrinter();
                xpsPrinter.PrinterName = printerName;

                // Must be set before PreparePrintTicket, which uses it to choose between the
                // Ralvirix and the public print ticket stored on the job.
                IsRalvirixFeaturePrintTicket = WholePrintCapabilities.IsSupportRalvirixFeaturePTPC(printerName);

                bool isChanged = false;
                // isChanged comes back true when an option ticket path is configured or any ticket
                // source succeeded; in normal mode it decides whether the ticket is applied at
                // all.
                PrintTicket pt = PreparePrintTicket(printerName, out isChanged);

                // PreparePrintTicket may have waited for the job end, so cancellation is checked
                // again before any input is touched.
                if (_jobCancel)
                {
                    if ( isOSWinXPOR2003 )
                    {
                        ((XpsPrinterDotNet)xpsPrinter).Dispose();
                    }                    
                    return;
                }

                #endregion

                #region set input data & print ticket
                // Bind job mode is chosen purely by the presence of a ROLL_UP_DOCUMENT entry in
                // the job's extension info.
                if (IsBindJobMode())
                {
                    // bindjob mode.
                    var docRollUp = (RollUpDocument)_jobInfo.ExtentionInfoCollection[ExtentionInfoConsts.ROLL_UP_DOCUMENT];
                    docRollUp.PrintTicket = pt;
                    docRollUp.PrinterName = printerName;

                    if (isOSWinXPOR2003)
                    {
                        ((XpsPrinterDotNet)xpsPrinter).RollUpDocument = docRollUp;
                    }
                    else
                    {
                        // Win32 path: the roll-up document is saved under the input file's name
                        // inside the bindjob folder, and that merged XPS is printed instead of the
                        // input.
                        string desFile = CreateBindJobFilePath();
                        bool isSave = SaveRollUpDocument(docRollUp, desFile);
                        if (isSave)
                        {
                          _mergedXPSDocument = desFile;
                        }
                        else
                        {
                          // If saving fails, the ticket is written into the original input file
                          // and that file is printed instead.
                          setPrintTicketToXPS(_jobInfo.InputFileName, pt);
                        }
                        // change input file
                        xpsPrinter.FileName = isSave ? _mergedXPSDocument : _jobInfo.InputFileName;

                        // setPrintTicketToXPS returns without writing when the job is canceled, so
                        // the flag is checked before going on to print.
                        if (_jobCancel)
                        {
                            return;
                        }
                    }

                }
                else
                {
                    // set input data
                    xpsPrinter.FileName = _jobInfo.InputFileName;

                    // set print ticket
                    if(isChanged)
                    {
                      // XP/2003 passes the ticket to the printer object as a job-level ticket;
                      // later systems rewrite the ticket inside the input XPS file itself. Without
                      // a changed ticket, the XPS prints with the ticket it already carries.
                      if (isOSWinXPOR2003)
                      {
                          ((XpsPrinterDotNet)xpsPrinter).JobPT = pt;
                      }
                      else
                      {
                          //Workaround : When executing print job in Win7 environment, print job cancel. 
                         setPrintTicketToXPS(_jobInfo.InputFileName, pt);
                         if (_jobCancel)
                         {
                             return;
                         }
                      }
                    }
                    
                }
                #endregion

                #region set job name
                xpsPrinter.JobName = _jobInfo.DocumentName;
                #endregion

                // These UTC timestamps bracket only the Print call and are stored in the job's
                // START_TIME and END_TIME entries once it returns.
                DateTime startTime = DateTime.UtcNow;

                #region create JobTrackingThread
                JobTrackigThreadParams jobTrackingParams;
                // Tracking needs the spooler job ID, so NotifyJobID is hooked up before the
                // tracking thread starts; the thread then blocks until that callback fires.
                if (Option.TrackingJob)
                {
                    SendUsageLog_JobTracking();

                    xpsPrinter.NotifyJobIdDelegate = NotifyJobID;

                    jobTrackingParams = new JobTrackigThreadParams(printerName);
                    trackingJobThread = new Thread(StartJobTrackingThread);
                    trackingJobThread.Name = "StartJobTrackingThread";
                    trackingJobThread.SetApartmentState(ApartmentState.STA);
                    trackingJobThread.Start(jobTrackingParams);
                }
                #endregion

                #region check job canceling before print
                if (_jobCancel)
                {
                    Logger.Debug("Job cancel");
                    // Without printing, NotifyJobID never fires, so the tracking thread is aborted
                    // rather than left waiting on _autoResetEvent.
                    if (trackingJobThread != null) { trackingJobThread.Abort(); }
                    if ( isOSWinXPOR2003 )
                    {
                        ((XpsPrinterDotNet)xpsPrinter).Dispose();
                    }
                    return;
                }
                #endregion

                #region send usage log
                // The PrintSetting log reads Ralvirix-specific ticket fields, so it is sent only
                // for printers with that support; the Driver log is sent for every printer.
                if ( IsRalvirixFeaturePrintTicket ) 
                {
                    SendUsageLog_PrintSetting(pt);
                }
                SendUsageLog_PrinterDriver(printerName, IsRalvirixFeaturePrintTicket);
                #endregion

                #region print
                try
                {
                    // Timing, usage logs and the print log below run only after Print returns
                    // without an XpsPrintException.
                    xpsPrinter.Print();
                }
                catch (XpsPrintException e)
                {
                    // A print failure ends the workflow through IsEnd and skips the time entries,
                    // the Print usage log and the print log.
                    Logger.Error(e.Message);
                    Logger.Info("The workflow will be canceled.");
                    this.IsEnd = true;
                    if (trackingJobThread != null) { trackingJobThread.Abort(); }
                    if ( isOSWinXPOR2003 )
                    {
                        ((XpsPrinterDotNet)xpsPrinter).Dispose();
                    }
                    return;
                }

                #endregion

                DateTime endTime = DateTime.UtcNow;

                #region save start and finish printing time  
                // if there's this extention ,then update
                if ( _jobInfo.ExtentionInfoCollection.ContainsKey(ExtentionInfoConsts.START_TIME) )
                {
                    _jobInfo.ExtentionInfoCollection[ExtentionInfoConsts.START_TIME] = startTime;
                }
                else
                {
                    _jobInfo.ExtentionInfoCollection.Add(ExtentionInfoConsts.START_TIME, startTime);
                }
                if ( _jobInfo.ExtentionInfoCollection.ContainsKey(ExtentionInfoConsts.END_TIME) )
                {
                    _jobInfo.ExtentionInfoCollection[ExtentionInfoConsts.END_TIME] = endTime;
                }
                else
                {
                    _jobInfo.ExtentionInfoCollection.Add(ExtentionInfoConsts.END_TIME, endTime);
                }
                #endregion

                #region send usage log
                SendUsageLog_Print();
                #endregion

                #region output log  
                // The print log needs the option flag and Ralvirix ticket support together.
                if ( Option.OutputPrintLog &&  IsRalvirixFeaturePrintTicket )
                {
                    Logger.Info("Output print log.");
                    OutputPrintlog(pt, printerName);
                }
                #endregion

                if (isOSWinXPOR2003)
                {
                    ((XpsPrinterDotNet)xpsPrinter).Dispose();
                }
                
            }
            catch (ThreadAbortException)
            {
                  // If this thread is aborted, the tracking thread is aborted too so it does not
                  // outlive the job; the runtime re-raises the abort at the end of this catch, so
                  // "--End--" is not logged.
                  if ( trackingJobThread != null )
                  {
                      trackingJobThread.Abort();
                  }
            }

            Logger.Debug("--End--");
            return;
        }

        #region Check whether the input data is exist
        /// <summary>
        /// In bind job mode the input counts as present when the roll-up holds at least one page
        /// ticket; otherwise the input file must exist on disk.
        /// </summary>
        private bool IsFileCreated()
        {
            bool bTemp = true;

            if (IsBindJobMode())
            {
                // bindjob mode.
                if (!IsPageExist())
                {
                    bTemp= false;
                }
                
            }
            else
            {
                string strTemp = _jobInfo.InputFileName;

                if (!File.Exists(strTemp))
                {
                    bTemp = false;
                }
            }
            
            return bTemp;
        }
        #endregion

        #region Check whether the bind job contains pages
        private bool IsPageExist()
        {
            bool bTemp = false;
            var docRollUp = (RollUpDocument)_jobInfo.ExtentionInfoCollection[ExtentionInfoConsts.ROLL_UP_DOCUMENT];
            // A null list and an empty list both count as having no pages.
            if (docRollUp.PagePTList != null && docRollUp.PagePTList.Count > 0)
            {
                bTemp = true;
            }

            return bTemp;
        }
        #endregion

        #region Message to MarketClient
        /// <summary>
        /// messageFormat is a composite format string whose {0} receives the job name; the method
        /// name passed to the notifier is empty.
        /// </summary>
        private void NotifyErrorMessage(string jobName, string messageFormat)
        {
            string methodName = "";
            string message = string.Format(messageFormat, jobName);
            ClientPortalNotifier.Info(methodName, message, true);
        }
        #endregion

        #region Get bind job info from extend information
        /// <summary>
        /// Returns null when the job has no BIND_JOB_INFO entry instead of failing on the missing
        /// key.
        /// </summary>
        private BindJobInfo GetBindJobInfo()
        {
            BindJobInfo info = null;
            if (_jobInfo.ExtentionInfoCollection.ContainsKey(ExtentionInfoConsts.BIND_JOB_INFO))
            {
                info =(BindJobInfo)_jobInfo.ExtentionInfoCollection[ExtentionInfoConsts.BIND_JOB_INFO];
            }
            return info;
        }
        #endregion

        /// <summary>
        /// Asks the printer's capabilities whether a track ID can be placed in the ticket; the
        /// using block disposes the capabilities object on both returns.
        /// </summary>
        private bool IsSupportTrackId(string printerName)
        {
            using (var capabilities = new WholePrintCapabilities(printerName))
            {
                if (capabilities.IsSupportedTrackID)
                {
                    Logger.Debug(string.Format("The selected printer \"{0}\" is support putting TrackID.",
                                        printerName));
                    return true;
                }
                else
                {
                    Logger.Debug(string.Format("Cannot track job because the selected printer \"{0}\" is not support putting TrackID.",
                                        printerName));
                    return false;
                }
            }

        }

        /// <summary>
        /// Called with the spooler job ID. The ID is stored before the event is set, so the woken
        /// tracking thread reads it; a Set on an event already closed by Close is ignored.
        /// </summary>
        public void NotifyJobID(int jobId)
        {
            Logger.Debug(String.Format("Received JobID [{0}]", jobId));
            _jobId = jobId;
            try
            {
                _autoResetEvent.Set();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Body of the tracking thread. It waits only while no ID has arrived, so a callback that
        /// fires before the thread starts is not lost: the ID is already stored and the wait is
        /// skipped.
        /// </summary>
        private void StartJobTrackingThread(object o)
        {
            try
            {
                if (_jobId == -1)
                {
                    Logger.Debug("Wait for JobID creation...");
                    _autoResetEvent.WaitOne();
                    // Still -1 after waking only if NotifyJobID delivered -1; tracking can then go
                    // on with the track ID alone.
                    if (_jobId == -1)
                    {
                        Logger.Info("job id is not set.");
                    }
                    else
                    {
                        Logger.Debug(String.Format("JobID created [{0}]", _jobId));
                    }
                }

                var jobTrackingParam = (JobTrackigThreadParams)o;

                string printerName = jobTrackingParam.pritnerName;
                string hostAddress = PrintSpoolerAPIAccessor.GetHostAddress(printerName);

                // Tracking needs at least one key: a spooler job ID or a track ID placed in the
                // ticket by PreparePrintTicket. With job ID 12 and no track ID, JobTracker
                // receives "12" and a null track ID.
                if ((_jobId == -1) && String.IsNullOrEmpty(_trackId))
                {
                    Logger.Info("Cannot track job because both JobID and TrackID are nothing.");
                    return;
                }

                Logger.Debug("Call JobTracker.Start.");

                try
                {
                    // Tracker failures are logged and swallowed here. An abort is re-raised by the
                    // runtime at the end of each catch, so the outer catch sees it as well.
                    JobTracker.Start(
                    _jobId.ToString(),
                    _trackId,
                    hostAddress,
                    printerName,
                    _jobInfo.DocumentName,
                    JOBTRACKING_INTERVAL,
                    JOBTRACKING_TIMEOUT,
                    "public"
                    );
                }
                catch (ThreadAbortException)
                {
                }
                catch (OutOfMemoryException e)
                {
                    throw e;
                }
                catch (Exception ex)
                {
                    Logger.Info("Failed JobTracker.Start. " + ex.Message);
                }

            }
            catch (ThreadAbortException)
            {
            }
            catch (OutOfMemoryException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                // Errors outside the tracker call, such as a failed cast of the thread parameter
                // or a failed host lookup, are logged with their stack trace and rethrown on this
                // thread.
                Logger.Debug("Exception occurred. " + e.Message + "\r\n" + e.StackTrace);
                throw e;
            }
        }

        /// <summary>
        /// The usage log calls swallow every exception so that a logging failure never changes the
        /// outcome of printing.
        /// </summary>
        private void SendUsageLog_JobTracking()
        {
            try
            {
                UsageLoggerNotifier.Write(UsageLoggerFunction.JobTracking, null, 0);
            }
            catch
            {
            }
        }

        private void SendUsageLog_Print()
        {
            try
            {
                UsageLoggerNotifier.Write(UsageLoggerFunction.Print, null, 0);
            }
            catch
            {
            }
        }

        private void SendUsageLog_PrinterDriver(string printerName, bool isSupportPTPC)
        {
            PrinterKind kind = GetPrinterKind(printerName, isSupportPTPC);
            string message = GetPrinterDriverMessage(kind);

            try
            {
                UsageLoggerNotifier.Write(UsageLoggerFunction.Driver, message, 0);
            }
            catch
            {
            }
        }

        /// <summary>
        /// A printer whose config file name lowercases to BASIC_DRIVER_COLOR gives "0"; a
        /// feature-capable driver gives "1"; any other gives "2".
        /// </summary>
        private string GetPrinterDriverMessage(PrinterKind kind)
        {
            if ( kind == PrinterKind.Basic )
            {
                return "0";
            }
            else if ( kind == PrinterKind.SupportDriver )
            {
                return "1";
            }
            else
            {
                return "2";
            }
        }

        /// <summary>
        /// The basic-driver check comes first, so a basic driver counts as Basic even when it
        /// supports the Ralvirix feature; an empty config file name always gives Other.
        /// </summary>
        private PrinterKind GetPrinterKind( string printerName, bool isSupportPTPC )
        {
            string configFileName = PrintSpoolerAPIAccessor.GetDriverConfigFileName(printerName);
            if ( string.IsNullOrEmpty(configFileName) )
            {
                return PrinterKind.Other;
            }
            configFileName = configFileName.ToLower();
            if ( configFileName == BASIC_DRIVER_COLOR )
            {
                return PrinterKind.Basic;
            }
            
            if ( isSupportPTPC )
            {
                return PrinterKind.SupportDriver;
            }
            else
            {
                return PrinterKind.Other;
            }
        }

        /// <summary>
        /// Builds the five flags from the Ralvirix view of the ticket, where anything not
        /// explicitly on counts as off, including null and Unknown. A color, two-sided, 2-up ticket
        /// without booklet or staple gives "1;1;0;1;0"; a null ticket sends nothing.
        /// </summary>
        private void SendUsageLog_PrintSetting(PrintTicket pt)
        {
            if (pt != null)
            {
                using ( var requestPT = new WholePrintTicket(pt.GetXmlStream()) ) {
                    string color;
                    // Any output color other than Color, such as monochrome, is reported as off.
                    switch (requestPT.OutputColor)
                    {
                        case OutputColor.Color:
                            color = PRINTSETTING_MESSAGE_ON;
                            break;
                        default:
                            color = PRINTSETTING_MESSAGE_OFF;
                            break;
                    }

                    string duplex;
                    switch (requestPT.JobDuplexAllDocumentsDirection)
                    {
                        case null:
                        case JobDuplexAllDocumentsDirection.Unknown:
                        case JobDuplexAllDocumentsDirection.Off:
                            duplex = PRINTSETTING_MESSAGE_OFF;
                            break;
                        default:
                            duplex = PRINTSETTING_MESSAGE_ON;
                            break;
                    }

                    string booklet;
                    JobBooklet? tmpBooklet = requestPT.JobBooklet.Booklet;
                    switch (tmpBooklet)
                    {
                        case null:
                        case JobBooklet.Unknown:
                        case JobBooklet.Off:
                            booklet = PRINTSETTING_MESSAGE_OFF;
                            break;
                        default:
                            booklet = PRINTSETTING_MESSAGE_ON;
                            break;
                    }

                    // PagesPerSheet == null means "1"
                    int? pagesPerSheet = requestPT.JobNUpAllDocumentsContiguously.PagesPerSheet;
                    // A missing N-up value is treated as one page per sheet, so only values other
                    // than 1 turn the flag on.
                    if (pagesPerSheet == null)
                    {
                        pagesPerSheet = 1; // default
                    }
                    string nup = pagesPerSheet == 1 ?
                        PRINTSETTING_MESSAGE_OFF :
                        PRINTSETTING_MESSAGE_ON;

                    string staple;
                    switch (requestPT.JobStapleAllDocuments)
                    {
                        case null:
                        case JobStapleAllDocuments.None:
                        case JobStapleAllDocuments.Unknown:
                            staple = PRINTSETTING_MESSAGE_OFF;
                            break;
                        default:
                            staple = PRINTSETTING_MESSAGE_ON;
                            break;
                    }

                    var messageJob = string.Format(PRINTSETTING_MESSAGE_FORMAT,
                        color,
                        duplex,
                        booklet,
                        nup,
                        staple
                    );

                    // Only out-of-memory errors escape; other failures are logged as info and the
                    // abort is left to the runtime.
                    try
                    {
                        UsageLoggerNotifier.Write(UsageLoggerFunction.PrintSetting, messageJob, 0);
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch (OutOfMemoryException e)
                    {
                        throw e;
                    }
                    catch (Exception e)
                    {
                        Logger.Info(e.Message);
                    }

                }
            }
        }

        /// <summary>
        /// Collects job name, user, page and paper counts and ticket settings into
        /// PrintLogParameters and sends them. A missing JOB_INFO_1 entry or an empty user name
        /// skips the log entirely.
        /// </summary>
        private void OutputPrintlog(PrintTicket pt, string printerName)
        {
            var info = new PrintLogParameters();
            try
            {
                JOB_INFO_1 ji1 = (JOB_INFO_1)_jobInfo.ExtentionInfoCollection[ExtentionInfoConsts.JOB_INFO_1];

                info.JobName = ji1.pDocument;
                info.UserName = ji1.pUserName;
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
                Logger.Info("Print log was not send because job name and user name is not able to get.");
                return;
            }

            if (string.IsNullOrEmpty(info.UserName))
            {
                Logger.Info("Print log was not send because user name is not able to get.");
                return;
            }

            // A page count of zero or less is sent as an empty string.
            info.PageCount = _preparedPageNumber > 0 ? _preparedPageNumber.ToString() : "";

            if (pt != null)
            {
                using (var wpt = new WholePrintTicket(pt.GetXmlStream()))
                {
                    // Unlike the usage log, copies and N-up carry real numbers: a missing copy
                    // count gives "1", a 4-up ticket gives NUp "4", and a 1-up or missing value
                    // gives "0".
                    info.Copies = wpt.CopyCount == null ? "1" : wpt.CopyCount.ToString();
                    info.Color = wpt.OutputColor == OutputColor.Color ? "1" : "0";

                    JobDuplexAllDocumentsDirection? duplex = wpt.JobDuplexAllDocumentsDirection;
                    // Duplex is "1" only when the value is present and neither Off nor Unknown.
                    info.Duplex = (duplex != JobDuplexAllDocumentsDirection.Off &&
                        duplex != JobDuplexAllDocumentsDirection.Unknown &&
                        duplex != null) ? "1" : "0";

                    // PagesPerSheet == null means "1"
                    int? pagesPerSheet = wpt.JobNUpAllDocumentsContiguously.PagesPerSheet;
                    if (pagesPerSheet == null)
                        pagesPerSheet = 1; // default
                    info.NUp = pagesPerSheet == 1 ? "0" : pagesPerSheet.ToString();

                    string filePath = _jobInfo.InputFileName;

                    // Paper count is computed from the input file and the ticket; a result of zero
                    // or less is sent as an empty string. In bind job mode this is still the
                    // original input file, not the merged XPS.
                    int count = PrintUtil.GetTotalPaperCountForRalvirixPT(filePath, printerName, wpt);
                    info.PaperCount = count > 0 ? count.ToString() : (info.PaperCount = "");
                }
            }

            // A null printer name is sent as an empty string. With a null ticket, copies, color,
            // duplex, N-up and paper count are never assigned here.
            info.PrinterName = printerName != null ? printerName : "";

            try
            {
              PrintLoggerNotifier.Write(info);
            }
            catch (ThreadAbortException)
            {
            }
            catch (OutOfMemoryException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                Logger.Info(e.Message);
            }
        }

        /// <summary>
        /// Writes a Log for the given time span using the printer's current ticket, then records
        /// the log and ticket file names in the job extension info, keeping any names already
        /// stored. The printer name comes from Option, not from SelectPrinter.
        /// </summary>
        private void OutputLog(IXpsPrinter xpsPrinter, DateTime startTime, DateTime endTime)
        {
            string printerName = Option.PrinterName;
            int userId = 10; //temp

            System.IO.MemoryStream pt = xpsPrinter.PrintTicket.GetXmlStream();
            
            Log log = new Log(startTime, endTime, pt, printerName, userId);

            log.CreateLog();
            // The ticket stream is closed only after CreateLog has used it.
            pt.Close();

            if (!_jobInfo.ExtentionInfoCollection.ContainsKey(ExtentionInfoConsts.PSLIB_FULL_LOG_FILE_NAME))
            {
                _jobInfo.ExtentionInfoCollection.Add(ExtentionInfoConsts.PSLIB_FULL_LOG_FILE_NAME, log.FullLogFileName);
            }
            if (!_jobInfo.ExtentionInfoCollection.ContainsKey(ExtentionInfoConsts.PSLIB_FULL_PT_FILE_NAME))
            {
                _jobInfo.ExtentionInfoCollection.Add(ExtentionInfoConsts.PSLIB_FULL_PT_FILE_NAME, log.FullPTFileName);
            }
        }
        #region select a printer

        /// <summary>
        /// A job-level OUTPUT entry overrides the printer named in the option file.
        /// </summary>
        private string SelectPrinter()
        {
            //Priority : WF Extention > Option File
            if (_jobInfo.ExtentionInfoCollection.ContainsKey(ExtentionInfoConsts.OUTPUT))
            {
                return (string)_jobInfo.ExtentionInfoCollection[ExtentionInfoConsts.OUTPUT];
            }
            return Option.PrinterName;
        }

        #endregion

        #region prepare PrintTickert
        /// <summary>
        /// Ticket sources are tried in order: the option's ticket file, then the job's stored
        /// Ralvirix or public ticket depending on IsRalvirixFeaturePrintTicket, then the ticket
        /// inside the input XPS. A found ticket gets a track ID if needed and is merged and
        /// validated against the printer. Returns null when the option ticket file cannot be
        /// parsed, when the job is canceled while waiting, or when no source yields a ticket.
        /// </summary>
        private PrintTicket PreparePrintTicket(string printerName, out bool isChanged)
        {
          isChanged = false;

          PrintTicket pt = null;

          #region set PrintTicket from print option
          string printTicketPath = GetPrintTicketPath();
          // A configured but missing file is only logged; isChanged is still set and the later
          // sources are tried.
          if (!string.IsNullOrEmpty(printTicketPath))
          {
            if (File.Exists(printTicketPath))
            {
              using (System.IO.MemoryStream stream = new MemoryStream())
              {
                try
                {
                  byte[] buffer = File.ReadAllBytes(printTicketPath);
                  stream.Write(buffer, 0, buffer.Length);
                  stream.Seek(0, SeekOrigin.Begin);
                  pt = new PrintTicket(stream);
                }
                catch (OutOfMemoryException e)
                {
                  throw e;
                }
                catch (Exception)
                {
                  Logger.Error("The PrintTicket file as defined in rule definition file of print option cannot read.");
                  return null;
                }
              }
            }
            else
            {
              Logger.Error("The PrintTicket file defined in rule definition file of print option does not exsit.");
            }
            isChanged = true;
          }
          if (pt == null)
          {
            // Only the stored ticket matching the printer's feature support is used, and an entry
            // holding anything other than a PrintTicket is ignored.
            if (IsRalvirixFeaturePrintTicket &&
                _jobInfo.ExtentionInfoCollection.ContainsKey(ExtentionInfoConsts.RALVIRIX_PRINT_TICKET) &&
                _jobInfo.ExtentionInfoCollection[ExtentionInfoConsts.RALVIRIX_PRINT_TICKET] is PrintTicket
               )
            {
                pt = (PrintTicket)_jobInfo.ExtentionInfoCollection[ExtentionInfoConsts.RALVIRIX_PRINT_TICKET];
                isChanged = true;
            }
            else if (!IsRalvirixFeaturePrintTicket &&
                _jobInfo.ExtentionInfoCollection.ContainsKey(ExtentionInfoConsts.PUBLIC_PRINT_TICKET) &&
                _jobInfo.ExtentionInfoCollection[ExtentionInfoConsts.PUBLIC_PRINT_TICKET] is PrintTicket
                )
            {
                pt = (PrintTicket)_jobInfo.ExtentionInfoCollection[ExtentionInfoConsts.PUBLIC_PRINT_TICKET];
                isChanged = true;
            }
          }
          #endregion

          #region get PrintTicket from XPS    
          
          // Though pt has been got from extended information 
          // The job settings and driver private part could be changed in Job
          // so get pt from XPS document is necessary   

          if (pt==null)
          {
            //
            // wait for all input data is clossed
            // because generated PT must be merged with spooler xps PT
            //
            if (!_jobEnd)
            {
              // Reading the ticket from the input XPS requires the spooled file to be complete.
              Logger.Debug("Wait for job end...");              
              _autoEventEndJob.WaitOne();
              Logger.Debug("Job end");                  
            }
            
            if (_jobCancel)
            {
              Logger.Debug("Job cancel");
              return null;
            }
            
            try
            {
              // If this also fails, pt stays null and the method returns null without validation.
              pt = XpsData.GetPrintTicket(base.JobInfo.InputFileName);
              isChanged = true;
            }
            catch (XpsDataException)
            {
              Logger.Error("Get PrintTicket from XPSDocument is failed.");
              // nothing to do
            }
          }          
          #endregion

          // Track ID and validation run only when one of the sources produced a ticket.
          if (pt != null && pt!=null)
          {
            #region track id
            if (IsSupportTrackId(printerName))
            {
              WholePrintTicket wpt = new WholePrintTicket(pt.GetXmlStream());

              try
              {
                // A track ID already present in the ticket is kept and _trackId stays null; only a
                // missing one is generated, written back and re-parsed into a new PrintTicket.
                if (String.IsNullOrEmpty(wpt.JobTrackID))
                {
                  _trackId = TrackIDCreator.CreateTrackID();
                  wpt.JobTrackID = _trackId;
                  pt = new PrintTicket(wpt.GetXmlStream());
                  isChanged = true;
                }
              }
              finally
              {
                if (wpt != null)
                {
                  wpt.Dispose();
                }
              }
            }
            #endregion

            // merge & validate print ticket with printer capabilities
            pt = PrintUtil.MergeAndValidate(printerName, pt);
          }
          return pt;
        }

        /// <summary>
        /// Rewrites the job's input XPS in place with the given ticket, after the job end so the
        /// file is no longer being written; on cancel nothing is changed.
        /// </summary>
        private void setPrintTicketToXPS(string xpsDocument, PrintTicket printTicket)
        {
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

        #endregion

        #region deselialize Option
        /// <summary>
        /// Replaces Option with a fresh deserialization; the file is opened read-only with read
        /// sharing so other readers of the option file are not blocked.
        /// </summary>
        private void DeselializeOption()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(PrintOption));
            using (FileStream fs = new FileStream(OptionFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Option = (PrintOption)serializer.Deserialize(fs);
            }
        }
        #endregion

        #region get PrintTicket path
        /// <summary>
        /// get PrintTicket file path define in OptionXML
        /// </summary>
        /// <returns></returns>
        private string GetPrintTicketPath()
        {
            // A bare file name is resolved against the option file's folder, and a path with a
            // directory is used as is. For example, ticket "a.xml" with option file
            // C:\opt\print.xml gives C:\opt\a.xml.
            if (Option.PrintTicket != null)
            {
                string filePath = Option.PrintTicket;
                if (String.IsNullOrEmpty(Path.GetDirectoryName(filePath)))
                {
                    filePath = Path.GetDirectoryName(OptionFilePath) + "\\" + filePath;
                }
                return filePath;
            }
            return null;
        }
        #endregion

        #region Initialize

        // Conent of Initialize function is all of prepare function of previous.
        private bool _Initialize()
        {
            // An empty option path is only logged and still counts as success, leaving Option
            // unset; a path to a missing file makes the method fail.
            bool result = true;

            //get option file path
            if (String.IsNullOrEmpty(OptionFilePath))
            {
                Logger.Info("The path of option file is null or empty.");
            }
            else
            {
                if (File.Exists(OptionFilePath))
                {
                    DeselializeOption();
                }
                else
                {
                    Logger.Error("Option file not exist.");
                    result = false;
                }
            }
            return result;
        }

        private bool IsBindJobMode()
        {
            if (_jobInfo.ExtentionInfoCollection.ContainsKey(ExtentionInfoConsts.ROLL_UP_DOCUMENT))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the bindjob path from UserDataPath and the input file's name, creating the folder
        /// and deleting any existing file of that name so the save starts fresh.
        /// </summary>
        private string CreateBindJobFilePath()
        {
            string userDataPath = ConfigurationManager.AppSettings["UserDataPath"];
            string tmpPath = userDataPath + "\\bindjob";

            Directory.CreateDirectory(tmpPath);

            string filename = tmpPath + "\\" + Path.GetFileName(_jobInfo.InputFileName);
            if (File.Exists(filename))
            {
                File.Delete(filename);
            }
            return filename;

        }

        /// <summary>
        /// Deletion errors are ignored so that Close always completes.
        /// </summary>
        private void DeleteBindFile()
        {
            // delete bind file
            if (!String.IsNullOrEmpty(_mergedXPSDocument))
            {
                try
                {
                    File.Delete(_mergedXPSDocument);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Removes the bindjob folder with everything in it; any failure is ignored so Prepare goes
        /// on to load the options.
        /// </summary>
        private static void DeleteBindJobDir()
        {
            string userDataPath = ConfigurationManager.AppSettings[ConfigurationConsts.USER_DATA_PATH];
            string tmpPath = userDataPath + "\\bindjob";

            if (Directory.Exists(tmpPath))
            {
                try
                {
                    Directory.Delete(tmpPath,true);
                }
                catch
                { }
            }
        }

        

        /// <summary>
        /// Points the roll-up at the destination file and saves it there; a false return makes
        /// Execute fall back to the original input file. Aborts and out-of-memory errors are
        /// rethrown, everything else is logged.
        /// </summary>
        private bool SaveRollUpDocument(RollUpDocument documentRollUp, string destFile)
        {
            try
            {
                documentRollUp.Uri = new Uri(destFile);
                documentRollUp.Save();
                return true;
            }
            catch (ThreadAbortException e)
            {
                throw e;
            }
            catch (OutOfMemoryException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                Logger.Error("Bind job error. " + e.Message + "\n" + e.StackTrace);
                return false;
            }

        }

        #endregion

        /// <summary>
        /// Set in Execute from the printer's capabilities before PreparePrintTicket reads it; false
        /// until then.
        /// </summary>
        private bool IsRalvirixFeaturePrintTicket { get; set; }
    }
}

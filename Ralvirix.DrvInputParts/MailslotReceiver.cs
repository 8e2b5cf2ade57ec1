/*
 * Receives print-driver job events as JSON messages on a per-user mailslot and turns them into job
 * and page calls on the shared BindPrintFilter. MessageReceiveThread blocks on the mailslot and
 * passes each message to Dispatch until it reads the Close command, which Close writes into the
 * same mailslot. Dispatch keys every event by a unique id built from the job id and submit time,
 * and tracks open jobs in _processingJobList. It also keeps each job's input file path so a failed
 * job's files can be deleted when its enddocpost arrives. A restartjobinfo event can switch on a
 * mode that cancels a given number of pending jobs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Configuration;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;

using Ralvirix.ClientPortal.Workflow;
using Ralvirix.ClientPortal.Workflow.PartsCreator;
using Ralvirix.Pslib.Util;
using System.IO;
using System.Runtime.Serialization.Json;
using Ralvirix.Pslib.Util.WebClient;
using System.Runtime.Serialization;
using Ralvirix.DrvInputParts.Properties;

namespace Ralvirix.ClientPortal.DrvInputParts {

  public class MailslotReceiver {
    private static readonly string CLOSE_COMMAND = "Close";
    private static readonly string RESTART_MODE = "1";

    /// <summary>
    /// This field is static, so every instance shares the name most recently computed by a
    /// constructor. Close must write to the same name that the read side opened.
    /// </summary>
    private static string mailslotname;
    private static string assemblyname;

    private AddPageFileDelegate addPageFileDelegate;
    private AddJobDelegate addJobDelegate;
    private EndJobDelegate endJobDelegate;
    private CancelJobDelegate cancelJobDelegate;

    private DeleteFilesDelegate deleteFilesDelegate;
    /// <summary>
    /// Maps a job uid to its input document path. It is filled at startdocpost and used to find the
    /// files to delete after a failure.
    /// </summary>
    private Dictionary<string, string> _inputFileNameCollection = new Dictionary<string, string>();
    /// <summary>
    /// Holds jobs that failed, keyed by uid; their later events are swallowed until enddocpost
    /// deletes their files.
    /// </summary>
    private Dictionary<string, string> _deleteJobCollection = new Dictionary<string, string>();
    /// <summary>
    /// Holds the uids between startdocpost and either enddocpost or cancel; a non-empty list makes
    /// the receiver report itself busy.
    /// </summary>
    private volatile List<string> _processingJobList = new List<string>();
    private BindPrintFilter _bindPrintFilter;

    /// <summary>
    /// Set from restartjobinfo and counted down once per startdocpost while _cancelPendingJob is
    /// on.
    /// </summary>
    private int _jobCounterForPendingJob;
    private bool _cancelPendingJob;
    private string _cancelJobName;

    public MailslotReceiver(
      AddPageFileDelegate addPageFileDelegate,
      AddJobDelegate addJobDelegate,
      EndJobDelegate endJobDelegate,
      CancelJobDelegate cancelJobDelegate,
      DeleteFilesDelegate deleteFilesDeleate,
      BindPrintFilter bindPrintFilter) {
      this.addPageFileDelegate = addPageFileDelegate;
      this.addJobDelegate = addJobDelegate;
      this.endJobDelegate = endJobDelegate;
      this.cancelJobDelegate = cancelJobDelegate;
      this.deleteFilesDelegate = deleteFilesDeleate;

      string parentID = ConfigurationManager.AppSettings["ParentID"];
      string userName = Environment.UserName;
      // The name combines the ParentID setting with the Windows user name, so each user gets a
      // separate slot.
      mailslotname = string.Format("{0}_{1}", parentID, userName);
      Logger.Debug("MailslotReceiver mailslotname[" + mailslotname + "]");
      string[] name = Assembly.GetExecutingAssembly().FullName.Split(',');
      MailslotReceiver.assemblyname = name[0];

      _bindPrintFilter = bindPrintFilter;
    }

    public bool IsCloseable() {
      return !isActive();
    }

    /// <summary>
    /// With force, the busy check is skipped. The Close command is posted even while jobs are open,
    /// and true is returned even if the slot could not be opened for writing.
    /// </summary>
    public bool Close(bool force) {
      if (!force) {
        if (isActive() == true) {
          return false;
        }
      }

      using (MailslotWrite write = new MailslotWrite()) {
        if (write.Create(mailslotname)) {
          write.Write(CLOSE_COMMAND);
        }
      }
      return true;
    }

    public void MessageReceiveThread() {
      try {
        MailslotRead read = new MailslotRead();
        if (read.Create(mailslotname) == true) {
          Logger.Debug("Mailslot standby is OK");
          for (; ; ) {
            // Empty reads are skipped and the loop keeps waiting.
            string readData = read.Read();

            if (!string.IsNullOrEmpty(readData)) {
              if (readData.Equals(CLOSE_COMMAND)) {

                read.Close();
                Logger.Debug("MailSlotReceiver will end watching send messages.");
                break;
              } else {
                Dispatch(readData);
              }
            }
          }
        }
      } catch (ThreadAbortException) {
      } catch (Exception ex) {
        Logger.Debug("Exception occurred. " + ex.Message + "\r\n" + ex.StackTrace);
        throw ex;
      }
    }

    private void Dispatch(string readData) {
      try {
        string jobUid = null;
        JobData jobData = DeserializeJsonData(readData);

        if (string.IsNullOrEmpty(jobData.@event)) {
          Logger.Error("Job event is null or empty.");
          return;
        }

        jobUid = CreateUniqueJobID(jobData);

        // A failed job gets no further filter calls. Only its enddocpost is acted on: it deletes
        // the files recorded for the job and forgets the job.
        if (_deleteJobCollection.Count > 0 && _deleteJobCollection.ContainsKey(jobUid)) {
          if (jobData.@event == "enddocpost") {
            string inputFileName = GetInputFileName(jobUid);
            deleteFilesDelegate(inputFileName);
            _deleteJobCollection.Remove(jobUid);
            DeleteInputFileName(jobUid);
          }
          return;
        }

        // In pending-job cancel mode, each startdocpost decrements the counter and records its
        // document path. While the counter is not negative, every event is swallowed, and each
        // enddocpost deletes the recorded document's files. With a counter of 2, the first two
        // jobs are dropped; the third startdocpost takes the counter to -1, ends the mode and is
        // processed normally.
        if (_cancelPendingJob) {
          Logger.Info("Cancel job mode.");
          if (jobData.@event == "startdocpost") {
            _cancelJobName = jobData.documentpath;
            _jobCounterForPendingJob--;
          }

          if (_jobCounterForPendingJob >= 0) {

            if (jobData.@event == "enddocpost") {
              Logger.Info(string.Format("Cancel job \"{0}\".",
                                        jobData.jobinfo1.pDocument));
              deleteFilesDelegate(_cancelJobName);
            }
            return;
          }
          Logger.Info("Cancel job mode end.");
          _cancelJobName = null;
          _cancelPendingJob = false;
        }

        // Events for a job that was never started here, or that has already ended or failed, are
        // dropped. Only startdocpost and restartjobinfo may arrive for an unknown uid.
        if (!_processingJobList.Contains(jobUid) && jobData.@event != "startdocpost" && jobData.@event != "restartjobinfo") {
          Logger.Debug(string.Format("*** JobID[{0}] {1} nothing ***",
                                     jobData.jobinfo1.JobId,
                                     jobData.@event));
          return;
        }

        Logger.Debug(string.Format("*** JobID[{0}] {1} start ***",
                                   jobData.jobinfo1.JobId,
                                   jobData.@event));

        try {
          switch (jobData.@event) {
            case "restartjobinfo":
              // In restart mode the pending-job prompt is skipped and no cancel mode is set.
              if (IsRestartMode()) {
                break;
              }

              // TotalPages of this event is used as the count of pending jobs to cancel.
              _jobCounterForPendingJob = (int)jobData.jobinfo1.TotalPages;
              Logger.Info(string.Format("Unprinted jobs remain. _jobCounterForPendingJob={0}", _jobCounterForPendingJob));
              string message = Resources.JobRemainMessage;
              string aptitle = ConfigurationManager.AppSettings["ParentProductName"];

              // The dialog is modal and blocks this thread, so no further mailslot message is
              // handled until the user answers.
              DialogResult result = MessageBox.Show(message, aptitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

              if (result == DialogResult.No) {
                Logger.Info("Remain jobs will be canceled.");
                _cancelPendingJob = true;
              } else {
                Logger.Info("Remain jobs will be processed.");
              }
               break;
            case "cancel":
              try {
                _bindPrintFilter.CancelJobFilter(jobUid);
                _inputFileNameCollection.Remove(jobUid);
              } finally {
                _processingJobList.Remove(jobUid);
              }
              break;
            case "startpage":
              break;
            case "endpage":
              string pagePath = jobData.pagepath;
              Dictionary<string, object> extentionPageInfoCollection = new Dictionary<string, object>();
              // The page print ticket entry is always added, with a null value when the event
              // carries none.
              if (string.IsNullOrEmpty(jobData.pageptpath)) {
                extentionPageInfoCollection.Add("InputXPSPagePrintTicketList", null);
              } else {
                extentionPageInfoCollection.Add("InputXPSPagePrintTicketList", jobData.pageptpath);
              }
              _bindPrintFilter.AddPageFilter(
                jobUid, pagePath, extentionPageInfoCollection);
              break;
            case "startdocpost":
              // A repeated startdocpost for a uid that is already open is ignored.
              if (_processingJobList.Contains(jobUid)) {
                Logger.Debug(string.Format("JobID[{0}] exist.", jobData.jobinfo1.JobId));
                break;
              }
              _processingJobList.Add(jobUid);
              string jobInputFile = jobData.documentpath;
              JOB_INFO_1 job_info_1 = jobData.jobinfo1;
              string documentName = job_info_1.pDocument;
              _inputFileNameCollection.Add(jobUid, jobInputFile);

              Dictionary<string, object> extentionInfoCollection = new Dictionary<string, object>();
              extentionInfoCollection.Add("JobInfo1", job_info_1);

              AddInputXPSJobPrintTicket(extentionInfoCollection, jobData);

              _bindPrintFilter.AddJobFilter(
                jobUid, jobInputFile, documentName, extentionInfoCollection);

              break;
            case "enddocpost":
              try {
                _bindPrintFilter.EndJobFilter(jobUid, null);
                _inputFileNameCollection.Remove(jobUid);
              } finally {
                _processingJobList.Remove(jobUid);
              }
              break;
            default:
              Logger.Info(string.Format("Event:[{0}] is not supported.", jobData.@event));
              break;
          }
          Logger.Debug(string.Format("*** JobID[{0}] {1} end ***",
                                     jobData.jobinfo1.JobId,
                                     jobData.@event));

        
        } catch (RuleFileException ex) {
          string inputFileName = GetInputFileName(jobUid);
          _deleteJobCollection.Add(jobUid, inputFileName);
          _processingJobList.Remove(jobUid);
          ClientPortalNotifier.Error("", ex.Message, true);

        } catch (ThreadAbortException) {
        } catch (Exception ex) {
          string inputFileName = GetInputFileName(jobUid);

          string productName = ConfigurationManager.AppSettings["ParentProductName"];
          string errorMsg = string.Format(Resources.String_CommonError, productName);

          Logger.Error(errorMsg);
          Logger.Error(ex.Message + "\r\n" + ex.StackTrace);

          _deleteJobCollection.Add(jobUid, inputFileName);
          _processingJobList.Remove(jobUid);
          MessageBox.Show(errorMsg, productName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      } catch (ThreadAbortException) {
      }catch (Exception ex) {
        Logger.Error(ex.Message + "\r\n" + ex.StackTrace);
      }
    }

    private bool IsRestartMode() {
      if (RESTART_MODE == ConfigurationManager.AppSettings["RestartMode"]) {
        return true;
      } else {
        return false;
      }
    }

    private string GetInputFileName(string uid) {
      string inputFileName = "";
      if (!string.IsNullOrEmpty(uid) && _inputFileNameCollection.ContainsKey(uid)) {
        inputFileName = _inputFileNameCollection[uid];
      }
      return inputFileName;
    }

    private void DeleteInputFileName(string uid) {
      if (!string.IsNullOrEmpty(uid) && _inputFileNameCollection.ContainsKey(uid)) {
        _inputFileNameCollection.Remove(uid);
      }
    }

    /// <summary>
    /// Adds the job print ticket only when the message carries a path; unlike the page ticket, no
    /// null entry is added.
    /// </summary>
    private static void AddInputXPSJobPrintTicket(Dictionary<string, object> extentionInfoCollection, JobData jobData) {
      if (jobData.jobptpath != null) {
        extentionInfoCollection.Add("InputXPSJobPrintTicket", jobData.jobptpath);
      }
    }

    /// <summary>
    /// Concatenates the assembly name, the JobId and each Submitted time field as decimal text with
    /// no separators or padding. The uid therefore stays the same for every event of one job.
    /// </summary>
    private string CreateUniqueJobID(JobData jobData) {
      StringBuilder uidBuilder = new StringBuilder();
      uidBuilder.Append(assemblyname);
      uidBuilder.Append(jobData.jobinfo1.JobId.ToString());
      uidBuilder.Append(jobData.jobinfo1.Submitted.wYear.ToString());
      uidBuilder.Append(jobData.jobinfo1.Submitted.wMonth.ToString());
      uidBuilder.Append(jobData.jobinfo1.Submitted.wDay.ToString());
      uidBuilder.Append(jobData.jobinfo1.Submitted.wHour.ToString());
      uidBuilder.Append(jobData.jobinfo1.Submitted.wMinute.ToString());
      uidBuilder.Append(jobData.jobinfo1.Submitted.wSecond.ToString());
      uidBuilder.Append(jobData.jobinfo1.Submitted.wMilliseconds.ToString());
      return uidBuilder.ToString();
    }

    /// <summary>
    /// On a parse failure, the empty JobData created first is returned; its null event makes
    /// Dispatch log the message and skip it.
    /// </summary>
    private JobData DeserializeJsonData(string data) {
      JobData jobData = new JobData();
      try {
        using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(data))) {
          DataContractJsonSerializer deresializer = new DataContractJsonSerializer(jobData.GetType());
          jobData = deresializer.ReadObject(stream) as JobData;
        }
      } catch (Exception) {
        Logger.Error("Deserialize job data is failed.");
      }
      return jobData;
    }

    private bool isActive() {
      if (_processingJobList.Count > 0) {
        return true;
      } else {
        return false;
      }
    }
  }

  /// <summary>
  /// Data contract for the JSON messages; the property names are the JSON keys.
  /// </summary>
  [DataContract]
  public class JobData {
    [DataMember]
    public string documentpath
    {
      get;
      set;
    }

    [DataMember]
    public string @event
    {
        get;
        set;
    }

    [DataMember]
    public JOB_INFO_1 jobinfo1
    {
        get;
        set;
    }

    [DataMember]
    public string jobptpath
    {
        get;
        set;
    }

    [DataMember]
    public int pageindex
    {
        get;
        set;
    }

    [DataMember]
    public string pagepath
    {
        get;
        set;
    }

    [DataMember]
    public string pageptpath
    {
        get;
        set;
    }

    [DataMember] 
    public int threadid 
    { 
        get; 
        set; 
    }

    [DataMember]
    public int version 
    {
        get; 
        set;
    }
  }
}

/*
 * Input part that feeds print-driver notifications into the workflow and deletes spool files
 * afterwards. Start builds one BindPrintFilter around the workflow delegates and shares it with
 * two background listeners: the bind-print pipe thread and the mailslot thread. Close stops the
 * listeners in that order and then closes the filter. Files that could not be deleted are kept in
 * the static _remainingFiles list and retried on every flow end and on close. If close still
 * leaves some, they are saved to a file under UserDataPath, and the next instance's constructor
 * reloads and retries them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using System.Runtime.Serialization;

using Ralvirix.ClientPortal.Workflow;
using Ralvirix.Pslib.Util;
using Ralvirix.DrvInputParts.Properties;
using System.Configuration;

namespace Ralvirix.ClientPortal.DrvInputParts {

  public class DrvInputParts : InputPart {
    private static readonly string REMAIN_FILES = "DrvInputParts.RemainFiles";

    private static List<string> _remainingFiles = new List<string>();

    private Thread messageReceiveThread;
    private MailslotReceiver receiver;
    private object lockObject = new object();
    private BindPrintConnector bindPrintConnector;
    private BindPrintFilter bindPrintFilter;

    /// <summary>
    /// Recovers the leftover list written by a previous Close and retries those deletions. It then
    /// removes the saved list file whether or not every deletion succeeded, so entries that still
    /// fail stay only in memory until the next retry.
    /// </summary>
    public DrvInputParts() {
      string fileName = GetRemainFileDataPath();
      if (fileName != null && File.Exists(fileName)) {
        object result = LoadFromBinaryFile(fileName);
        if (result != null && result is List<string>) {
          lock (lockObject) {
            _remainingFiles = (List<string>)result;
            if (_remainingFiles.Count != 0) {
              DeleteRemainingFiles();
            }
          }
        }
        try {
          File.Delete(fileName);
        } catch {
        }
      }
    }

    public override void Start(
      AddJobDelegate addJobDelegate,
      AddPageFileDelegate addPageFileDelegate,
      EndJobDelegate endJobDelegate,
      CancelJobDelegate cancelJobDelegate) 
    {
      Logger.Debug("DrvInput Start.");
      bindPrintFilter = new BindPrintFilter(addJobDelegate,
        addPageFileDelegate, endJobDelegate, cancelJobDelegate, BindPrintFilter.BindMode.Off);
      bindPrintConnector = new BindPrintConnector();
      bindPrintConnector.Start(bindPrintFilter);

      receiver = new MailslotReceiver(addPageFileDelegate,
                                      addJobDelegate,
                                      endJobDelegate,
                                      cancelJobDelegate,
                                      DeleteFiles,
                                      bindPrintFilter);
      messageReceiveThread = new Thread(new ThreadStart(receiver.MessageReceiveThread));
      messageReceiveThread.Name = "DrvInput.MessageReceiveThread";
      messageReceiveThread.Start();
    }

    public override bool Close(bool force) {
      Logger.Debug("DrvInput Close.");
      bool closed = true;

      // A forced close skips this busy check and continues even when a listener reports that it
      // could not stop.
      if (!force && !IsCloseable()) {
        Logger.Debug("Cannot close because processing.");
        return false;
      }

      if (bindPrintConnector != null) {
        // The bind-print thread is always sent an abort request here, so it stops even while a
        // bind job is in progress.
        closed = bindPrintConnector.Close(true);
      }

      if (closed || force) {
        if (receiver != null) {
          closed = receiver.Close(true);
        }
      }

      if (closed || force) {
        if (bindPrintFilter != null) {
          bindPrintFilter.Close();
        }

        if (messageReceiveThread != null) {
          try {
            messageReceiveThread.Abort();
          } catch {
          }
        }

        // The list is saved only if entries are still left after this extra deletion attempt.
        lock (lockObject) {
          DeleteRemainingFiles();
          if (_remainingFiles.Count != 0) {
            string fileName = GetRemainFileDataPath();
            if (fileName != null) {
              SaveToBinaryFile(_remainingFiles, fileName);
            }
          }
        }
      }

      if (closed) {
        Logger.Debug(string.Format("DrvInput Close End. closed = {0}", closed));
      }

      return closed;
    }

    private bool IsCloseable() {
      if (bindPrintFilter != null && !bindPrintFilter.IsCloseable()) {
        return false;
      }
      // When only the mailslot side is busy, the filter status is set to Idling before the close
      // is refused.
      if (receiver != null && !receiver.IsCloseable()) {
        bindPrintFilter.ChangeStatus(BindPrintFilter.Status.Idling);
        return false;
      }
      return true;
    }

    public override void OnFlowEnd(string uid, JobInfo jobInfo) {
      lock (lockObject) {
        bindPrintFilter.NotifyFlowEnd(uid, jobInfo);
        DeleteRemainingFiles();
      }
    }

    private static string GetRuleFileName() {
      return ConfigurationManager.AppSettings["RuleFileName"];
    }

    internal void DeleteFiles(string inputFile) {
      _DeleteFiles(inputFile);
    }

    /// <summary>
    /// Deletes every file in the input file's folder whose name starts with the input's name
    /// without its extension; for example spool\job1.xps also removes spool\job1_p1.xml. A failed
    /// deletion queues that one file in _remainingFiles, while a thread abort queues every file not
    /// yet deleted.
    /// </summary>
    internal static void _DeleteFiles(string inputFile) {
      if (string.IsNullOrEmpty(inputFile)) {
        Logger.Info("input file name is null or empty.");
        return;
      }

      string dir = Path.GetDirectoryName(inputFile);
      string fileName = Path.GetFileNameWithoutExtension(inputFile);

      string[] fileNames = Directory.GetFiles(dir, fileName + "*");

      int deletedCount = 0;
      foreach (string name in fileNames) {
        try {
          File.Delete(name);
          deletedCount++;
        } catch (ThreadAbortException) {
          for (int i = deletedCount; i < fileNames.Length; i++) {
            _remainingFiles.Add(fileNames[i]);
          }
        } catch (OutOfMemoryException oex) {
          throw oex;
        } catch (Exception ex) {
          Logger.Info("Deleting file failed.\r\n" + ex.Message);
          _remainingFiles.Add(name);
        }
      }
    }

    /// <summary>
    /// Iterates over a copy so that entries can be removed from _remainingFiles during the loop.
    /// Paths that can never be deleted (missing folder, unsupported or too long) are dropped. An
    /// IOException, such as a file still in use, keeps the entry for the next attempt. Every caller
    /// holds lockObject.
    /// </summary>
    private void DeleteRemainingFiles() {
      List<string> tmpList = new List<string>(_remainingFiles);
      foreach (string name in tmpList) {
        try {
          File.Delete(name);
          _remainingFiles.Remove(name);
        } catch (DirectoryNotFoundException) { // not found files
          _remainingFiles.Remove(name);
        } catch (NotSupportedException) {
          _remainingFiles.Remove(name);
        } catch (PathTooLongException) {
          _remainingFiles.Remove(name);
        } catch (IOException ex) {
          Logger.Info("IOException: Deleting file failed.\r\n" + ex.Message);
        } catch (ThreadAbortException) {
        } catch (OutOfMemoryException oex) {
          throw oex;
        } catch (Exception ex) {
          Logger.Info("Deleting file failed.\r\n" + ex.Message);
        }
      }
    }

    /// <summary>
    /// Reads an XML-serialized List&lt;string&gt; with DataContractSerializer. Any failure,
    /// including a missing or corrupt file, gives null, which the constructor treats as no
    /// leftovers.
    /// </summary>
    public static object LoadFromBinaryFile(string path) {
      object obj = null;
      try {
        using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read)) {
          DataContractSerializer serializer = new DataContractSerializer(typeof(List<string>));
          obj = serializer.ReadObject(fs);
        }
      } catch {
        obj = null;
      }
      return obj;
    }

    private static void SaveToBinaryFile(object obj, string path) {
      try {
        using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write)) {
          DataContractSerializer serializer = new DataContractSerializer(typeof(List<string>));
          serializer.WriteObject(fs, obj);
        }
      } catch {
      }
    }

    /// <summary>
    /// Appends the fixed file name to the UserDataPath setting with a backslash separator.
    /// </summary>
    private string GetRemainFileDataPath() {
      try {
        string userDataPath = ConfigurationManager.AppSettings["UserDataPath"];
        userDataPath += @"\" + REMAIN_FILES;
        return userDataPath;
      } catch {
      }
      return null;
    }
  }
}

/*
 * Tracks print jobs by uid, keeping for each one a JobInfoSet with the job's data, its event
 * handle and an end signal. A caller first registers a uid with GetJobEventHandle, then calls
 * AddJob, AddPage as each page arrives, and finally EndJob or CancelJob. Each of these steps
 * updates the JobInfo and raises the matching event on the handle. WaitForJobEnd blocks until end
 * or cancel signals, and DeleteJob disposes of the entry and removes it. Only dictionary access is
 * locked; the JobInfo itself is changed outside the lock.
 */
using System;
using System.Collections.Generic;
using Ralvirix.Pslib.Util;

namespace Ralvirix.ClientPortal.Workflow
{
    public class JobManager
    {
        /// <summary>
        /// Maps each uid to its JobInfoSet. Every lookup, add and remove goes through
        /// _jobCollectionLock.
        /// </summary>
        private volatile Dictionary<string, JobInfoSet> _jobCollection = new Dictionary<string, JobInfoSet>();
        private readonly object _jobCollectionLock = new object();

        /// <summary>
        /// Throws KeyNotFoundException for a uid that was never registered or was already deleted,
        /// so every public method except GetJobEventHandle needs an earlier GetJobEventHandle for
        /// that uid.
        /// </summary>
        private JobInfoSet GetJobInfoSet(string uid)
        {
            lock (_jobCollectionLock)
            {
                return _jobCollection[uid];
            }
        }

        /// <summary>
        /// Registers the uid with a fresh handle and an unsignalled end event. Subscribers must
        /// attach to the returned handle before AddJob, because events fire synchronously and are
        /// not replayed. Registering the same uid twice throws ArgumentException from
        /// Dictionary.Add.
        /// </summary>
        public JobEventHandle GetJobEventHandle(string uid)
        {
            JobEventHandle jobEventHandle = null;
            JobInfoSet jobInfoSet = new JobInfoSet();
            jobInfoSet.JobEventHandle = new JobEventHandle();
            lock (_jobCollectionLock)
            {
                _jobCollection.Add(uid, jobInfoSet);
            }
            jobEventHandle = jobInfoSet.JobEventHandle;
            return jobEventHandle;
        }
        /// <summary>
        /// Builds a new JobInfo at startdocpost with page 0, merges in the extension entries,
        /// stores it, and only then raises JobAdded, so handlers see a complete JobInfo. Calling it
        /// again for the same uid replaces the previous JobInfo.
        /// </summary>
        public void AddJob(string uid, string inputFullFileName, string documentName, Dictionary<string, object> extentionInfoCollection)
        {
            JobInfo jobInfo = new JobInfo();
            jobInfo.InputFileName = inputFullFileName;
            jobInfo.JobStatus.JobStatusParameter = JobStatusParameter.startdocpost;
            jobInfo.JobStatus.Page = 0;
            jobInfo.DocumentName = documentName;
            AddExtentionInfoCollection(jobInfo, extentionInfoCollection);
            GetJobInfoSet(uid).JobInfo = jobInfo;
            GetJobInfoSet(uid).JobEventHandle.NotifyJobAdded(GetJobInfoSet(uid).JobInfo);
        }
        public void AddPage(string uid, string pageFile, Dictionary<string, object> extentionInfoCollection)
        {
            // AddJob must have run first; otherwise JobInfo is null and adding the page throws
            // NullReferenceException.
            JobInfo jobInfo = GetJobInfoSet(uid).JobInfo;
            jobInfo.InputPageFileNameList.Add(pageFile);
            // The page number comes from the list count after the add, so the first page is 1 and
            // the third is 3. JobStatus.Page is incremented separately and matches it only when
            // AddJob started it at 0.
            int pageNumber = jobInfo.InputPageFileNameList.Count;
            AddExtentionInfoCollection(jobInfo, extentionInfoCollection);
            jobInfo.JobStatus.JobStatusParameter = JobStatusParameter.endpage;
            jobInfo.JobStatus.Page++;
            GetJobInfoSet(uid).JobEventHandle.NotifyPageAdded(pageNumber);
        }
        /// <summary>
        /// Raises JobEnd before signalling and before setting enddocpost, so handlers still run
        /// while the status is startdocpost or endpage.
        /// </summary>
        public void EndJob(string uid, Dictionary<string, object> extentionInfoCollection)
        {
            Logger.Debug("EndJob Start [" + uid + "]");
            JobInfo jobInfo = GetJobInfoSet(uid).JobInfo;
            AddExtentionInfoCollection(jobInfo, extentionInfoCollection);
            GetJobInfoSet(uid).JobEventHandle.NotifyJobEnd();
            // Any exception while fetching or signalling the end event is swallowed, so the status
            // below is still set to enddocpost.
            try
            {
                GetJobInfoSet(uid).AutoResetEvent.Set();
            }
            catch
            {
            }

            // IsEnd reads this status, letting a later WaitForJobEnd return without waiting.
            jobInfo.JobStatus.JobStatusParameter = JobStatusParameter.enddocpost;
            Logger.Debug("EndJob End [" + uid + "]");
        }
        /// <summary>
        /// Follows the same sequence as EndJob but raises JobCancel. A waiter is released the same
        /// way and sees the same enddocpost status, so the status alone cannot tell a cancel from
        /// an end.
        /// </summary>
        public void CancelJob(string uid, Dictionary<string, object> extentionInfoCollection)
        {
            Logger.Debug("CancelJob Start [" + uid + "]");
            JobInfo jobInfo = GetJobInfoSet(uid).JobInfo;
            AddExtentionInfoCollection(jobInfo, extentionInfoCollection);
            GetJobInfoSet(uid).JobEventHandle.NotifyJobCancel();
            try
            {
                GetJobInfoSet(uid).AutoResetEvent.Set();
            }
            catch
            {
            }

            jobInfo.JobStatus.JobStatusParameter = JobStatusParameter.enddocpost;
            Logger.Debug("CancelJob End [" + uid + "]");
        }

        /// <summary>
        /// Merges extension entries into the job's collection. Keys ending in "List" accumulate
        /// their values in a List&lt;object&gt;: adding PageList=a and later PageList=b yields [a,
        /// b]. All other keys are added once. A null jobInfo or a null collection does nothing. A
        /// non-List key that is already present throws ArgumentException, and an existing List key
        /// whose value is not a List&lt;object&gt; throws InvalidCastException.
        /// </summary>
        private static void AddExtentionInfoCollection(JobInfo jobInfo, Dictionary<string, object> extentionInfoCollection)
        {
            if (jobInfo == null)
            {
                return;
            }
            if (extentionInfoCollection != null)
            {
                foreach (KeyValuePair<string, object> kvp in extentionInfoCollection)
                {
                    if (kvp.Key.EndsWith("List"))
                    {
                        if (jobInfo.ExtentionInfoCollection.ContainsKey(kvp.Key))
                        {
                            ((List<object>)jobInfo.ExtentionInfoCollection[kvp.Key]).Add(kvp.Value);
                        }
                        else
                        {
                            List<object> tmpList = new List<object>();
                            tmpList.Add(kvp.Value);
                            jobInfo.ExtentionInfoCollection.Add(kvp.Key, tmpList);
                        }
                    }
                    else
                    {
                        jobInfo.ExtentionInfoCollection.Add(kvp.Key, kvp.Value);
                    }
                }
            }
        }
        /// <summary>
        /// Closes the end event and forgets the uid; any later call with that uid throws
        /// KeyNotFoundException.
        /// </summary>
        public void DeleteJob(string uid)
        {
            Logger.Debug("DeleteJob Start [" + uid + "]");
            lock (_jobCollectionLock)
            {
                _jobCollection[uid].Dispose();
                _jobCollection.Remove(uid);
            }
            Logger.Debug("DeleteJob End [" + uid + "]");
        }
        /// <summary>
        /// Returns true only once EndJob or CancelJob has set enddocpost. Throws
        /// NullReferenceException if AddJob never ran for the uid.
        /// </summary>
        private bool IsEnd(string uid)
        {
            Logger.Debug("IsEnd Start [" + uid + "]");
            JobStatusParameter jobStatusParameter = GetJobInfoSet(uid).JobInfo.JobStatus.JobStatusParameter;
            Logger.Debug("JobStatus is " + GetJobInfoSet(uid).JobInfo.JobStatus.JobStatusParameter.ToString());
            if (jobStatusParameter == JobStatusParameter.enddocpost)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns at once if the job has already ended, and otherwise blocks with no timeout. An
        /// AutoResetEvent stays signalled until one wait consumes it, so a Set that lands between
        /// the status check and WaitOne still releases this wait. Each Set releases only one
        /// waiter.
        /// </summary>
        public void WaitForJobEnd(string uid)
        {
            Logger.Debug("WaitForJobEnd Start [" + uid + "]");
            if(IsEnd(uid) == false)
            {
                Logger.Debug("Wait for job end...");
                GetJobInfoSet(uid).AutoResetEvent.WaitOne();
                Logger.Debug("Job is end.");
            }
            Logger.Debug("WaitForJobEnd End [" + uid + "]");
        }

        /// <summary>
        /// Returns null until AddJob has run for the uid.
        /// </summary>
        public JobInfo GetJobInfo(string uid)
        {
            return GetJobInfoSet(uid).JobInfo;
        }
    }
}

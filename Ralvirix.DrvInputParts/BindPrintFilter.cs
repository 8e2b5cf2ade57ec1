/*
 * Routes print jobs from an input source to four downstream delegates, either one to one or, in
 * AplLink mode, by merging several incoming jobs into a single bind job keyed by a bind id.
 * TryAplBindPrintStart opens a bind with an expected job count. AddJobFilter, AddPageFilter and
 * EndJobFilter then record each job's documents and pages in a BindJobInfo and hand each ended
 * job's input file to a BindJobManager, forwarding only the first job and every page under the
 * bind id. A bind closes through endJobDelegate or cancelJobDelegate when the started jobs reach
 * the count, on a failure or cancel, when ChangeAplBindJobCount lowers the count, or when the
 * event timer expires after a job has ended. The Status value drives setup and reset of the
 * per-bind state, and NotifyFlowEnd later disposes managers and deletes input files.
 */
using System;
using Ralvirix.Pslib.Util;
using System.Collections.Generic;
using Ralvirix.ClientPortal.Workflow;
using WebClient = Ralvirix.Pslib.Util.WebClient;

namespace Ralvirix.ClientPortal.DrvInputParts
{
    public class BindPrintFilter
    {
        /// <summary>
        /// Idling is the default value, so a new filter starts Idling. Processing holds while a job
        /// or bind is open, and IsCloseable sets Closed.
        /// </summary>
        public enum Status
        {
            Idling,
            Processing,
            Closed
        }

        /// <summary>
        /// Off passes each job through under its own id. AplLink is set only by
        /// TryAplBindPrintStart, and each reset to Idling returns to the mode given to the
        /// constructor.
        /// </summary>
        public enum BindMode
        {
            Off,
            AplLink
        }

        /// <summary>
        /// A uid or index lookup failure makes EndJobFilter return without notifying anyone. The
        /// three AddDocumentFailed values mirror the outcomes of BindJobManager.AddDocument.
        /// </summary>
        private enum AddBindJobResult
        {
            Success,
            NotExsistJob,
            NotExistUid,
            AddDocumentFailed,
            AddDocumentFailed_OutOfMemory,
            AddDocumentFailed_ExceptionOccured
        }

        /// <summary>
        /// Last event seen in the current bind, set back to None on each reset. OnTimeUp and
        /// ChangeAplBindJobCount close a bind only in MiddleJobFinished, meaning a job has ended
        /// but the bind is still short of its count.
        /// </summary>
        private enum BindJobStatus
        {
            FirstJobStarted,
            MiddleJobStarted,
            MiddleJobFinished,
            None
        }

        /// <summary>
        /// Does nothing when the status is unchanged, so a second Processing call keeps the current
        /// BindJobInfo and manager. Entering Processing builds new ones. Entering Idling clears the
        /// current bind id, info, manager, job-id map, bind mode and job status. Closed keeps all
        /// fields as they are.
        /// </summary>
        public void ChangeStatus(Status status)
        {
            Logger.Debug("ChangeStatus");
            if (_status != status)
            {
                switch (status)
                {
                    case Status.Processing:
                        Logger.Debug("Status.Processing");
                        InitFields();
                        break;
                    case Status.Closed:
                        Logger.Debug("Status.Closed");
                        break;
                    case Status.Idling:
                        Logger.Debug("Status.Idling");
                        ResetFields();
                        break;
                    default:
                        Logger.Debug("Status default");
                        ResetFields();
                        break;
                }
                _status = status;
            }
        }

        /// <summary>
        /// Per-bind record, keyed by bind id from TryAplBindPrintStart until NotifyFlowEnd removes
        /// it, so it outlives the reset to Idling that clears the current-bind fields.
        /// </summary>
        private class AplBindPrintInfo
        {
            public AplBindPrintInfo(string bindId, int jobCount)
            {
                JobCount = jobCount;
                BindId = bindId;
                JobIdList = new List<string>();
                JobIdCollection = new Dictionary<string, int>();
                IsJobEnd = false;
                IsJobCanceled = false;
                IsFlowEnd = false;
            }

            /// <summary>
            /// Compared with JobIdList.Count, so it is reached by jobs started, not by jobs ended.
            /// </summary>
            public int JobCount
            {
                get;
                set;
            }

            public string BindId
            {
                get;
                set;
            }

            /// <summary>
            /// Unique job ids in arrival order. GetAplBindId searches these lists to map a job back
            /// to its bind.
            /// </summary>
            public List<string> JobIdList
            {
                get;
                set;
            }

            /// <summary>
            /// The first job sets this to the filter's own _jobIdCollection instance, so the
            /// entries of later jobs in the same bind are visible through it.
            /// </summary>
            public Dictionary<string, int> JobIdCollection
            {
                get;
                set;
            }

            /// <summary>
            /// Saved from the latest ended job while the bind is still short, then passed to
            /// endJobDelegate when a count change or a timeout closes the bind.
            /// </summary>
            public string LastJobId
            {
                get;
                set;
            }

            public Dictionary<string, object> LastEndJobInfo
            {
                get;
                set;
            }
            /// <summary>
            /// Set by NotifyFlowEnd. IsCloseable refuses while any record still has it false.
            /// </summary>
            public Boolean IsFlowEnd
            {
                get;
                set;
            }

            /// <summary>
            /// Set once end or cancel has been sent for the bind, after which EndJobFilter ignores
            /// further end events for it.
            /// </summary>
            public Boolean IsJobEnd
            {
                get;
                set;
            }

            /// <summary>
            /// Makes the eventual close send cancelJobDelegate instead of endJobDelegate.
            /// </summary>
            public Boolean IsJobCanceled
            {
                get;
                set;
            }
            /// <summary>
            /// The first job's BindJobInfo, disposed when the record is removed.
            /// </summary>
            public BindJobInfo BindJobInfo
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Managers are keyed by bind id in AplLink mode and by unique job id in Off mode.
        /// NotifyFlowEnd or Close disposes each entry.
        /// </summary>
        private volatile Dictionary<string, AplBindPrintInfo> _aplBindPrintInfoCollection = new Dictionary<string, AplBindPrintInfo>();
        private volatile Dictionary<string, BindJobManager> _bindJobManagerCollection = new Dictionary<string, BindJobManager>();
        private AddJobDelegate addJobDelegate;
        private AddPageFileDelegate addPageFileDelegate;
        private EndJobDelegate endJobDelegate;
        private CancelJobDelegate cancelJobDelegate;

        /// <summary>
        /// Restored into _bindMode by each reset to Idling.
        /// </summary>
        private BindMode _defaultBindMode;
        private BindMode _bindMode;
        /// <summary>
        /// Null outside a bind. OnTimeUp reads it from the timer's Elapsed thread.
        /// </summary>
        private volatile string _currentBindId;

        /// <summary>
        /// Rebuilt on each entry to Processing and nulled on each return to Idling.
        /// </summary>
        private BindJobInfo _currentBindJobInfo;
        private BindJobManager _currentBindJobManager;
        private volatile Status _status;
        private JobEventIntervalTimer _timer;
        private BindJobStatus _bindJobStatus = BindJobStatus.None;
        /// <summary>
        /// Maps a unique job id to its document index, numbered 0, 1, 2 in arrival order, and is
        /// cleared on Idling.
        /// </summary>
        private Dictionary<string, int> _jobIdCollection = new Dictionary<string, int>();

        // コンストラクタ
        public BindPrintFilter(AddJobDelegate addJobDelegate, AddPageFileDelegate addPageFileDelegate, EndJobDelegate endJobDelegate, CancelJobDelegate cancelJobDelegate, BindMode bindMode = BindMode.Off)
        {
            this.addPageFileDelegate = addPageFileDelegate;
            this.addJobDelegate = addJobDelegate;
            this.endJobDelegate = endJobDelegate;
            this.cancelJobDelegate = cancelJobDelegate;
            _bindMode = bindMode;
            _defaultBindMode = bindMode;
            // The manager stays null until the first switch to Processing. OnTimeUp runs on each
            // expiry of the timer.
            _currentBindJobInfo = new BindJobInfo();
            _timer = new JobEventIntervalTimer();
            _timer.AddElapsedEventHandler(OnTimeUp);
        }

        public bool IsCloseable()
        {
            // Returns false while any bind flow is unfinished or a job is open. Otherwise it
            // switches to Closed as a side effect and returns true.
            if (IsExistProcessingFlow())
            {
                Logger.Debug("Some flows are processing.");
                return false;
            }
            if (IsProcessing())
            {
                Logger.Debug("Current job is processing.");
                return false;
            }
            Logger.Debug("Not active.");
            ChangeStatus(Status.Closed);
            return true;
        }

        public bool IsProcessing()
        {
            if (_status != Status.Processing)
            {
                return false;
            }
            return true;
        }

        private bool IsExistProcessingFlow()
        {
            if(_aplBindPrintInfoCollection != null)
            {
                // A record counts as in flight until NotifyFlowEnd marks it, which is the only
                // place IsFlowEnd becomes true.
                foreach(KeyValuePair<string, AplBindPrintInfo> kvp in _aplBindPrintInfoCollection)
                {
                    if(!kvp.Value.IsFlowEnd)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void AddJobFilter(string uniqueJobId, string inputFullFileName, string documentName, Dictionary<string, object> extentionInfoCollection = null)
        {
            // Every entry point stops the timer first and restarts it on exit, so the interval
            // measures the silence between job events.
            _timer.StopTimer();

            Logger.Debug("[BindPrintFilter]AddJobFilter uid(" + uniqueJobId + ")");
            if (extentionInfoCollection == null)
            {
                extentionInfoCollection = new Dictionary<string, object>();
            }
            // Must run before CreateBindJobInfo, because a reset to Idling leaves
            // _currentBindJobInfo null until InitFields rebuilds it.
            ChangeStatus(Status.Processing);
            CreateBindJobInfo(uniqueJobId, inputFullFileName, documentName, extentionInfoCollection);
            switch (_bindMode)
            {
                case BindMode.AplLink:
                    AplBindPrintInfo api = GetAplBindPrintInfoCollection(_currentBindId);
                    // Only the first job of a bind reaches addJobDelegate, under the bind id and
                    // carrying the BindJobInfo and roll-up document. Later jobs are only recorded.
                    // Registering a second manager under the same bind id would make
                    // Dictionary.Add throw.
                    if (api.JobIdList.Count == 0)
                    {
                        extentionInfoCollection.Add(ExtentionInfoConsts.BIND_JOB_INFO, _currentBindJobInfo);
                        extentionInfoCollection.Add(ExtentionInfoConsts.ROLL_UP_DOCUMENT, _currentBindJobManager.DocumentRollUp);
                        api.BindJobInfo = _currentBindJobInfo;
                        api.JobIdCollection = _jobIdCollection;
                        _bindJobManagerCollection.Add(_currentBindId, _currentBindJobManager);
                        addJobDelegate(_currentBindId, inputFullFileName, documentName, extentionInfoCollection);
                        _bindJobStatus = BindJobStatus.FirstJobStarted;
                    }
                    else
                    {
                        _bindJobStatus = BindJobStatus.MiddleJobStarted;
                    }
                    // Example: with JobCount 2, jobs j1 then j2 leave JobIdList as [j1, j2], and
                    // only j1 triggered addJobDelegate.
                    api.JobIdList.Add(uniqueJobId);
                    break;

                case BindMode.Off:
                default:
                    // Off mode forwards every job under its own id, with no BindJobInfo entry.
                    extentionInfoCollection.Add(ExtentionInfoConsts.ROLL_UP_DOCUMENT, _currentBindJobManager.DocumentRollUp);
                    _bindJobManagerCollection.Add(uniqueJobId, _currentBindJobManager);
                    addJobDelegate(uniqueJobId, inputFullFileName, documentName, extentionInfoCollection);
                    _bindJobStatus = BindJobStatus.FirstJobStarted;
                    break;
            }
            _timer.StartTimer();
        }

        public void AddPageFilter(string uniqueJobId, string pageFile, Dictionary<string, object> extentionInfoCollection = null)
        {
            _timer.StopTimer();

            Logger.Debug("[BindPrintFilter]AddPageFilter uid(" + uniqueJobId + ")");
            // A page whose uid is not in _jobIdCollection is not recorded but is still forwarded.
            AddBindPageInfo(uniqueJobId, pageFile, extentionInfoCollection);
            switch (_bindMode)
            {
                case BindMode.AplLink:
                    addPageFileDelegate(_currentBindId, pageFile, extentionInfoCollection);
                    break;

                case BindMode.Off:
                default:
                    addPageFileDelegate(uniqueJobId, pageFile, extentionInfoCollection);
                    break;
            }
            _timer.StartTimer();
        }

        public void EndJobFilter(string uniqueJobId, Dictionary<string, object> extentionInfoCollection = null)
        {
            _timer.StopTimer();

            Logger.Debug("[BindPrintFilter]EndJobFilter uid(" + uniqueJobId + ")");
            if (_bindMode == BindMode.AplLink)
            {
                // A job found in no bind's JobIdList is ignored.
                string aplBindId = GetAplBindId(uniqueJobId);
                if (string.IsNullOrEmpty(aplBindId))
                {
                    Logger.Debug("This job is not exist.");
                    return;
                }
                AplBindPrintInfo apbpi = GetAplBindPrintInfoCollection(aplBindId);
                if (apbpi == null)
                {
                    Logger.Debug("This job is not exist.");
                    return;
                }
                if(apbpi.IsJobEnd)
                {
                    Logger.Debug("This job has already finished.");
                    return;
                }
                // Looks up the document through the bind record's map and info, but adds it to
                // _currentBindJobManager.
                AddBindJobResult result = AddBindJob(uniqueJobId, apbpi.JobIdCollection, apbpi.BindJobInfo);
                if (result == AddBindJobResult.NotExistUid || result == AddBindJobResult.NotExsistJob)
                {
                    // notifier通知は不要。二重通知になる可能性があり。
                    return;
                }
                if (result == AddBindJobResult.AddDocumentFailed_OutOfMemory)
                {
                    // メモリ不足
                    BindDocumentInfo info = _currentBindJobInfo.BindDocumentInfoCollection[0];
                    String documentName = info.DocumentName;
                    NotifyErrorMessage(documentName, Ralvirix.DrvInputParts.Properties.Resources.String_JobCanceled_OutOfMemory);
                    apbpi.IsJobCanceled = true;
                }
                else if (result == AddBindJobResult.AddDocumentFailed_ExceptionOccured)
                {
                    // 結合できない
                    BindDocumentInfo info = _currentBindJobInfo.BindDocumentInfoCollection[0];
                    String documentName = info.DocumentName;
                    NotifyErrorMessage(documentName, Ralvirix.DrvInputParts.Properties.Resources.String_JobCanceled);
                    apbpi.IsJobCanceled = true;
                }
                else if (result == AddBindJobResult.AddDocumentFailed)
                {
                    apbpi.IsJobCanceled = true;
                }
                // Trace for JobCount 2: ending j1 with only j1 started gives 1 < 2, so the bind
                // waits. After j2 is added and ended the count is 2, so endJobDelegate fires under
                // the bind id.
                if (apbpi.IsJobCanceled || this.IsAplBindPrintEnd(this._currentBindId))
                {
                    AplBindPrintInfo apbpi2 = GetAplBindPrintInfoCollection(aplBindId);
                    apbpi2.IsJobEnd = true;
                    // Runs before the delegate and resets the current fields, so the delegate call
                    // uses the local aplBindId.
                    ChangeStatus(Status.Idling);
                    if (!apbpi2.IsJobCanceled)
                    {
                        Logger.Debug("End Job");
                        endJobDelegate(aplBindId, extentionInfoCollection);
                    }
                    else
                    {
                        Logger.Debug("Cancel Job");
                        cancelJobDelegate(aplBindId, extentionInfoCollection);
                    }
                }
                else
                {
                    // aplBindIDではまだJobが足りていない。
                    // aplBindを最後まで終わらせるため設定情報は保存する。再開したいため。
                    AplBindPrintInfo apbpi3 = GetAplBindPrintInfoCollection(_currentBindId);
                    // Kept so that ChangeAplBindJobCount or OnTimeUp can finish the bind with this
                    // job's end info.
                    apbpi3.LastJobId = uniqueJobId;
                    apbpi3.LastEndJobInfo = extentionInfoCollection;
                    _bindJobStatus = BindJobStatus.MiddleJobFinished;
                    // If no further event arrives within the interval, OnTimeUp closes the bind.
                    _timer.StartTimer();
                }
                return;
            }
            else
            {
                // In Off mode the map is cleared on every return to Idling, so the job normally
                // sits at index 0.
                AddBindJobResult result = AddBindJob(uniqueJobId, _jobIdCollection, _currentBindJobInfo);
                if (result == AddBindJobResult.NotExistUid || result == AddBindJobResult.NotExsistJob)
                {
                    // notifier通知は不要。二重通知になる可能性があり。
                    return;
                }
                if (result == AddBindJobResult.AddDocumentFailed_OutOfMemory)
                {
                    // メモリ不足
                    BindDocumentInfo info = _currentBindJobInfo.BindDocumentInfoCollection[0];
                    String documentName = info.DocumentName;
                    NotifyErrorMessage(documentName, Ralvirix.DrvInputParts.Properties.Resources.String_JobCanceled_OutOfMemory);
                    Logger.Debug("Cancel Job");
                    cancelJobDelegate(uniqueJobId, extentionInfoCollection);
                }
                else if (result == AddBindJobResult.AddDocumentFailed_ExceptionOccured)
                {
                    // 結合できない
                    BindDocumentInfo info = _currentBindJobInfo.BindDocumentInfoCollection[0];
                    String documentName = info.DocumentName;
                    NotifyErrorMessage(documentName, Ralvirix.DrvInputParts.Properties.Resources.String_JobCanceled);
                    Logger.Debug("Cancel Job");
                    cancelJobDelegate(uniqueJobId, extentionInfoCollection);
                }
                else if (result == AddBindJobResult.AddDocumentFailed)
                {
                    Logger.Debug("Cancel Job");
                    cancelJobDelegate(uniqueJobId, extentionInfoCollection);
                }
                else
                {
                    endJobDelegate(uniqueJobId, extentionInfoCollection);
                }
            }
            // Only Off mode reaches this line, because the AplLink branch returns earlier.
            ChangeStatus(Status.Idling);
        }

        // jobIdCollectionに面付け文書、面付対象小文書が含まれる状態で呼んでください。
        private AddBindJobResult AddBindJob(string uniqueJobId, Dictionary<string, int> jobIdCollection, BindJobInfo bindJobInfo)
        {
            // A two-step lookup maps the uid to a document index and the index to a
            // BindDocumentInfo. A missing uid gives NotExsistJob, and a missing index gives
            // NotExistUid.
            if (!jobIdCollection.ContainsKey(uniqueJobId))
            {
                Logger.Error("Error. uid[" + uniqueJobId + "] is not contained.");
                return AddBindJobResult.NotExsistJob;
            }

            int index = jobIdCollection[uniqueJobId];
            if (!bindJobInfo.BindDocumentInfoCollection.ContainsKey(index))
            {
                Logger.Error("Error. Job [" + index + "] is not contained.");
                return AddBindJobResult.NotExistUid;
            }
            BindDocumentInfo bdi = bindJobInfo.BindDocumentInfoCollection[index];
            string inputFileName = bdi.InputFileName;
            // Any AddDocumentResult other than the three named ones maps to AddDocumentFailed.
            AddDocumentResult addDocumentResult = _currentBindJobManager.AddDocument(inputFileName);
            if (addDocumentResult == AddDocumentResult.Success)
            {
                return AddBindJobResult.Success;
            }
            else if (addDocumentResult == AddDocumentResult.Failed_OutOfMemory)
            {
                return AddBindJobResult.AddDocumentFailed_OutOfMemory;
            }
            else if (addDocumentResult == AddDocumentResult.Failed_ExceptionOccured)
            {
                return AddBindJobResult.AddDocumentFailed_ExceptionOccured;
            }
            else
            {
                return AddBindJobResult.AddDocumentFailed;
            }
        }

        /// <summary>
        /// Cancels at once under the bind id in AplLink mode, or under the job id in Off mode, with
        /// no extension info.
        /// </summary>
        public void CancelJobFilter(string uniqueJobId)
        {
            _timer.StopTimer();

            Logger.Debug("[BindPrintFilter]CancelJobFilter uid(" + uniqueJobId + ")");

            string key = uniqueJobId;
            if (_bindMode == BindMode.AplLink)
            {
                // Null when the job belongs to no bind, in which case no cancel is sent.
                key = GetAplBindId(uniqueJobId);
            }
            if (key != null)
            {
                cancelJobDelegate(key, null);
            }

            if (_bindMode == BindMode.AplLink)
            {
                AplBindPrintInfo api = GetAplBindPrintInfoCollection(key);
                if (api != null)
                {
                    api.IsJobEnd = true;
                }
                // Only cancelling the current bind releases the filter. A cancel for an older bind
                // leaves the filter's status as it is.
                if (key == _currentBindId)
                {
                    ChangeStatus(Status.Idling);
                }
            }
            else
            {
                ChangeStatus(Status.Idling);
            }
        }

        /// <summary>
        /// Succeeds only from Idling. It switches to Processing, which builds a fresh BindJobInfo
        /// and manager, and then records the new bind.
        /// </summary>
        public bool TryAplBindPrintStart(string bindid, int jobCount)
        {
            Logger.Debug("[BindPrintFilter]TryAplBindPrintStart bid(" + bindid + ")");
            switch (_status)
            {
                case Status.Processing:
                    return false;
                case Status.Idling:
                    ChangeStatus(Status.Processing);
                    _currentBindId = bindid;
                    AplBindPrintInfo apbpi = new AplBindPrintInfo(bindid, jobCount);
                    // A bind id still present in the collection makes Dictionary.Add throw.
                    SetBindPrintInfoCollection(bindid, apbpi);
                    _bindMode = BindMode.AplLink;
                    return true;
                case Status.Closed:
                    Logger.Debug("Closed.");
                    return false;
                default:
                    // ここに来ることはないはず
                    Logger.Error("Unknown status");
                    return false;
            }
        }

        /// <summary>
        /// Only flags the bind. The cancel is sent later, when EndJobFilter, ChangeAplBindJobCount
        /// or OnTimeUp closes it. The method returns true even for an unknown bind id.
        /// </summary>
        public bool CancelAplBindJob(string bindid)
        {
            _timer.StopTimer();

            Logger.Debug("[BindPrintFilter]CancelAplBindJob bid(" + bindid + ")");
            if (IsExistAplBindId(bindid))
            {
                AplBindPrintInfo apbpi = GetAplBindPrintInfoCollection(bindid);
                apbpi.IsJobCanceled = true;
                _timer.StartTimer();
            }
            return true;
        }

        /// <summary>
        /// Returns true in every case, including for a bind already removed by NotifyFlowEnd.
        /// </summary>
        public bool ChangeAplBindJobCount(string bindid, int jobCount)
        {
            _timer.StopTimer();

            Logger.Debug("[BindPrintFilter]ChangeAplBindJobCount bid(" + bindid + ")");
            AplBindPrintInfo apbpi = GetAplBindPrintInfoCollection(bindid);
            if(apbpi == null)
            {
                Logger.Info("[BindPrintFilter]" + bindid + " is already finished.");
                return true;
            }
            apbpi.JobCount = jobCount;

            // Example: the count falls from 5 to 2 after two jobs have started and the last one
            // has ended, so 2 <= 2 closes the bind with the saved end info.
            if (jobCount <= apbpi.JobIdList.Count && _bindJobStatus == BindJobStatus.MiddleJobFinished)
            {
                // A new count of 0 marks the bind ended without calling either delegate.
                if (jobCount != 0 )
                {
                    // SCシーケンスがあるので、入力ジョブが5ジョブでも、SCを通すと6ジョブあったりする
                    if (!apbpi.IsJobCanceled)
                    {
                        endJobDelegate(bindid, apbpi.LastEndJobInfo);
                    }
                    else
                    {
                        cancelJobDelegate(bindid, apbpi.LastEndJobInfo);
                    }
                }
                apbpi.IsJobEnd = true;
                if (bindid == _currentBindId)
                {
                    ChangeStatus(Status.Idling);
                }
            }
            else if (_bindJobStatus == BindJobStatus.None)
            {
                if (bindid == _currentBindId)
                {
                    ChangeStatus(Status.Idling);
                }
            }
            else
            {
                // Any other state waits for more events, with a fresh timeout.
                _timer.StartTimer();
            }
            // SC認証などの余分なJobが発生した場合
            return true;
        }

        // jobIdListとjobCountを比較して終了判定する
        private Boolean IsAplBindPrintEnd(string bindid)
        {
            // An unknown bind id counts as ended.
            AplBindPrintInfo apbpi = GetAplBindPrintInfoCollection(bindid);
            if (apbpi == null)
            {
                Logger.Error("invalid case");
                return true;
            }

            // The bind is short until started jobs reach JobCount. A count exceeded by extra jobs
            // still counts as ended.
            if (apbpi.JobIdList.Count < apbpi.JobCount)
            {
                return false;
            }
            // apbpi.JobCount == apbpi.JobIdList.Count || apbpi.JobIdList.Count > apbpi.JobCount
            return true;
        }

        // jobIdCollectionは内部変数を使用する

        private void CreateBindJobInfo(string uniqueJobId, string inputFullFileName, string documentName, Dictionary<string, object> extentionInfoCollection)
        {
            // The document index equals the number of jobs already mapped, so the third job of a
            // bind gets 2. A uid already present makes Dictionary.Add throw.
            int count = _jobIdCollection.Count;
            _jobIdCollection.Add(uniqueJobId, count);

            JOB_INFO_1 jobInfo1 = new JOB_INFO_1();
            // Without these keys, the document gets an empty JOB_INFO_1 and a null print ticket.
            if (extentionInfoCollection != null && extentionInfoCollection.ContainsKey(ExtentionInfoConsts.JOB_INFO_1))
            {
                jobInfo1 = (JOB_INFO_1)extentionInfoCollection[ExtentionInfoConsts.JOB_INFO_1];
            }

            string ptStr = null;
            if (extentionInfoCollection != null && extentionInfoCollection.ContainsKey(ExtentionInfoConsts.INPUT_XPS_JOB_PRINTTICKET))
            {
                ptStr = (string)extentionInfoCollection[ExtentionInfoConsts.INPUT_XPS_JOB_PRINTTICKET];
            }

            _currentBindJobInfo.BindDocumentInfoCollection.Add(
                count,
                new BindDocumentInfo(
                    inputFullFileName,
                    jobInfo1,
                    documentName,
                    ptStr));
        }

        private void AddBindPageInfo(string uniqueJobId, string pageFile, Dictionary<string, object> extentionInfoCollection)
        {
            if (_jobIdCollection.ContainsKey(uniqueJobId))
            {
                // The page keeps its document's index, and it also receives a running index across
                // all pages of the bind, 0, 1, 2 in arrival order.
                int bdi = _jobIdCollection[uniqueJobId];
                BindDocumentInfo bind = _currentBindJobInfo.BindDocumentInfoCollection[bdi];
                string pt = null;
                if (extentionInfoCollection != null)
                {
                    if (extentionInfoCollection.ContainsKey(ExtentionInfoConsts.INPUT_XPS_PAGE_PRINTTICKET))
                    {
                        pt = (string)extentionInfoCollection[ExtentionInfoConsts.INPUT_XPS_PAGE_PRINTTICKET];
                    }
                }
                BindPageInfo bpi = new BindPageInfo(pageFile, pt, bdi);
                bind.PageInfoList.Add(bpi);
                int index = _currentBindJobInfo.BindPageInfoCollection.Count;
                _currentBindJobInfo.BindPageInfoCollection.Add(index, bpi);
            }
        }

        // フィールドを初期化する
        private void ResetFields()
        {
            // Records in _aplBindPrintInfoCollection and _bindJobManagerCollection survive this
            // reset, so a finished bind stays tracked until NotifyFlowEnd.
            _currentBindId = null;
            _currentBindJobInfo = null;
            _currentBindJobManager = null;
            _jobIdCollection.Clear();
            _bindMode = _defaultBindMode;
            _bindJobStatus = BindJobStatus.None;
        }

        private void InitFields()
        {
            // The manager is created here and nowhere else, so AddJobFilter and EndJobFilter rely
            // on Processing having been entered.
            _currentBindJobInfo = new BindJobInfo();
            _currentBindJobManager = new BindJobManager();
        }

        private void SetBindPrintInfoCollection(string key, AplBindPrintInfo aplBindPrintInfo)
        {
            // Throws on a duplicate key, through Dictionary.Add.
            _aplBindPrintInfoCollection.Add(key, aplBindPrintInfo);
        }

        private AplBindPrintInfo GetAplBindPrintInfoCollection(string key)
        {
            // Returns null for a null or unknown key instead of throwing.
            if (IsExistAplBindId(key))
            {
                return _aplBindPrintInfoCollection[key];
            }
            return null;
        }

        private void RemoveAplBindPrintInfoCollection(string key)
        {
            // Disposes the record's BindJobInfo before removing the record.
            if (IsExistAplBindId(key))
            {
                AplBindPrintInfo apbpi = _aplBindPrintInfoCollection[key];
                BindJobInfo bji = apbpi.BindJobInfo;
                if (bji != null)
                {
                    bji.Dispose();
                }
                _aplBindPrintInfoCollection.Remove(key);
            }
        }

        private void DisposeBindJobManager(string key)
        {
            // Disposes and forgets the manager registered under the key. An unknown key does
            // nothing.
            if (_bindJobManagerCollection.ContainsKey(key))
            {
                BindJobManager bjm = _bindJobManagerCollection[key];
                if (bjm != null)
                {
                    bjm.Dispose();
                    bjm = null;
                }
                _bindJobManagerCollection.Remove(key);
            }
        }

        private Nullable<Boolean> IsFlowEndAplBindPrintInfo(string key)
        {
            // Null for an unknown bind, otherwise its IsFlowEnd flag.
            AplBindPrintInfo apbpi = GetAplBindPrintInfoCollection(key);
            if (apbpi != null)
            {
                return apbpi.IsFlowEnd;
            }
            return null;
        }

        private Boolean IsExistAplBindId(string key)
        {
            if (key == null)
            {
                return false;
            }
            if(_aplBindPrintInfoCollection.ContainsKey(key))
            {
                return true;
            }
            return false;
        }
        private Boolean IsJobEnd(string key)
        {
            // A null or unknown key counts as ended.
            if (key == null)
            {
                return true;
            }
            if (!_aplBindPrintInfoCollection.ContainsKey(key))
            {
                return true;
            }
            return _aplBindPrintInfoCollection[key].IsJobEnd;
        }

        private string GetAplBindId(string jobId)
        {
            // A linear scan that returns the first bind whose job list holds the id.
            foreach(KeyValuePair<string, AplBindPrintInfo> kvp in _aplBindPrintInfoCollection)
            {
                if (kvp.Value.JobIdList.Contains(jobId))
                {
                    return kvp.Key;
                }
            }
            return null;
        }

        public void NotifyFlowEnd(string uid, JobInfo jobInfo)
        {
            Logger.Debug("[BindPrintFilter]NotifyFlowEnd uid(" + uid + ")");
            // Only the first job of an AplLink bind carries BIND_JOB_INFO, so uid is then a bind
            // id. For any other job, uid is the job's own id.
            bool isBindJob = ((Dictionary<string, object>)jobInfo.ExtentionInfoCollection).ContainsKey(ExtentionInfoConsts.BIND_JOB_INFO);
            if (isBindJob)
            {
                // AplBindPrintInfo Flow完了
                AplBindPrintInfo apbpi = GetAplBindPrintInfoCollection(uid);
                if (apbpi != null)
                {
                    apbpi.IsFlowEnd = true;
                }
            }

            // Runs in both modes, since managers are registered under bind ids and unique job ids
            // alike.
            DisposeBindJobManager(uid);
            if (isBindJob)
            {
                BindJobInfo bji = (BindJobInfo)((Dictionary<string, object>)jobInfo.ExtentionInfoCollection)[ExtentionInfoConsts.BIND_JOB_INFO];
                if (bji != null)
                {
                    // A bind deletes the input file of every document it merged, then drops its
                    // record, which disposes the BindJobInfo.
                    DeleteFiles(bji);
                }
                RemoveAplBindPrintInfoCollection(uid);
            }
            else
            {
                // A single job has only its own input file to delete.
                DrvInputParts._DeleteFiles(jobInfo.InputFileName);
            }
        }

        private static void DeleteFiles(BindJobInfo bindJobInfo)
        {
            if (bindJobInfo != null)
            {
                // The loop goes by document, because pages belong to their document's input file.
                foreach (BindDocumentInfo bdi in bindJobInfo.BindDocumentInfoCollection.Values)
                {
                    // BindDocumentInfo単位で削除する
                    DrvInputParts._DeleteFiles(bdi.InputFileName);
                }
            }
        }

        internal void OnTimeUp(object source, System.Timers.ElapsedEventArgs e)
        {
            // Fires on System.Timers.Timer's Elapsed event. The timer is stopped first, and
            // nothing restarts it here.
            _timer.StopTimer();
            Logger.Error("[BindPrintFilter]Time out has occured at waiting job event.");

            string key = _currentBindId;
            AplBindPrintInfo apbpi = GetAplBindPrintInfoCollection(key);
            // Off mode and a finished bind leave no record for the current id, so the timeout is
            // ignored.
            if(apbpi == null)
            {
                return;
            }
            // After a job has ended and the rest of the bind has not arrived in time, the bind is
            // closed with the saved end info, or cancelled with no info.
            if (_bindJobStatus == BindJobStatus.MiddleJobFinished)
            {
                Logger.Info("[BindPrintFilter]JobEnd.");
                AplBindPrintInfo apbpi2 = GetAplBindPrintInfoCollection(key);
                if(!apbpi2.IsJobCanceled)
                {
                    endJobDelegate(key, apbpi.LastEndJobInfo);
                }
                else
                {
                    cancelJobDelegate(key, null);
                }
                apbpi2.IsJobEnd = true;
                ChangeStatus(Status.Idling);
            }
            else if(_bindJobStatus == BindJobStatus.None)
            {
                ChangeStatus(Status.Idling);
            }            
        }

        internal void Close()
        {
            // Any exception during disposal is swallowed. The manager collection is set to null
            // afterwards.
            try
            {
                if (_timer != null)
                {
                    _timer.StopTimer();
                    _timer.Dispose();
                }
                if (_bindJobManagerCollection != null)
                {
                    foreach (BindJobManager bjm in _bindJobManagerCollection.Values)
                    {
                        bjm.Dispose();
                    }
                    _bindJobManagerCollection.Clear();
                    _bindJobManagerCollection = null;
                }
            }
            catch
            {
                // 何もしない
            }
        }

        private void NotifyErrorMessage(string jobName, string messageFormat)
        {
            string url = "";
            // The resource string is a format whose {0} receives the job name. The notifier is
            // given an empty url.
            string message = String.Format(messageFormat, jobName);
            WebClient.ClientPortalNotifier.Info(url, message, true);
        }
    }
}

/*
 * Runs one workflow per incoming job: an input part reports job events through the four callbacks
 * AddJob, AddPageFile, EndJob and CancelJob, and each added job gets its own FlowController
 * running on a dedicated STA thread. Pages, end and cancel requests are passed on to JobManager,
 * which the flow reaches through the event handle it was built with. A job list, a thread map and
 * a controller map, all keyed by uid, are shared between the input thread and the flow threads
 * under one lock. When a flow returns normally, its thread reports the job info to the input part,
 * deletes the job and clears its entries, then checks memory and may send a restart request.
 */
using Ralvirix.ClientPortal.Workflow.PartsCreator;
using Ralvirix.Pslib.Util;
using Ralvirix.Pslib.Util.WebClient;
using Ralvirix.Workflow.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Ralvirix.ClientPortal.Workflow
{
    /// <summary>
    /// Flowの管理
    /// </summary>
    public class FlowManager
    {
        /// <summary>
        /// Static, so it is shared by every FlowManager instance; it serializes the restart
        /// decision in TryRestart.
        /// </summary>
        private static object _lockObject = new object();
        /// <summary>
        /// Stays null if creation fails; TryRestart also sets it to null once a restart request is
        /// sent and uses that null as the "already sent" marker.
        /// </summary>
        private IInputPart _inputPart;
        private JobManager _jobManager = new JobManager();
        /// <summary>
        /// Flow threads keyed by uid. Entries are added in AddJob after the thread starts and
        /// removed by NotifyEndWorkflow or RemoveProcessingList; Close aborts whatever remains.
        /// </summary>
        private volatile Dictionary<string, Thread> _processingFlowCollection = new Dictionary<string, Thread>();

        /// <summary>
        /// Controllers keyed by uid, looked up by CancelJob to stop a running flow.
        /// </summary>
        private volatile Dictionary<string, FlowController> _processingFlowControllerCollection = new Dictionary<string, FlowController>();

        /// <summary>
        /// Uids whose input has not yet ended or been cancelled. Added first in AddJob and removed
        /// by EndJob or CancelJob, so a job counts as busy even before its thread is registered.
        /// </summary>
        private volatile List<string> _processingJobList = new List<string>();

        // 処理中のジョブ・スレッド・Flowの一覧は入力スレッドとFlowスレッドから更新されるため排他制御する
        private readonly object _processingLockObject = new object();

        /// <summary>
        /// Memory thresholds for TryRestart, set in the constructor to twice the values measured at
        /// startup. For example, a 60 MB working set at startup gives a 120 MB threshold.
        /// </summary>
        private long _maxTotalMemory = 0;

        private long _maxWorkingSet = 0;

        private long _maxPrivateWorkingSet = 0;

        /// <summary>
        /// Set in the constructor's finally block whether setup succeeded or not. AddJob waits on
        /// it because the input part is started before setup finishes.
        /// </summary>
        private volatile bool _isPrepared = false;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FlowManager()
        {
            try
            {
                InputPartsCreator creator = new InputPartsCreator();
                try
                {
                    // An exception here returns early, but the finally block still runs, so
                    // _isPrepared becomes true and the thresholds are measured.
                    _inputPart = creator.GetInputPart();
                }catch(Exception ex)
                {
                    Logger.Info("Flow is not started because exception occured. " + ex.Message);
                    return;
                }

                if (_inputPart == null)
                {
                    Logger.Info("Flow is not started because cannot create input part.");
                    return;
                }

                // Once started, the input part may call AddJob on another thread before the rule
                // sets below are built; this is why AddJob polls _isPrepared.
                _inputPart.Start(AddJob, AddPageFile, EndJob, CancelJob);

                // Builds the rule set list once with a placeholder uid and Initalize set, so a
                // RuleFileException surfaces at startup; the returned list is discarded.
                string jobUid = "dummy";
                FlowPartsCreator flowPartsCreator = new FlowPartsCreator();
                flowPartsCreator.Initalize = true;
                flowPartsCreator.CreateRuleSetList(_jobManager.GetJobEventHandle(jobUid));
            }
            catch (RuleFileException ex)
            {
                //RuleFileの或る一項目のパース失敗
                Logger.Error("RuleFileException occurred. " + ex.Message);
                // Reported to the client portal with an empty uid, because no job is involved yet.
                ClientPortalNotifier.Error("",ex.Message);
            }
            catch (Exception ex)
            {
                //RuleFileのパース失敗
                Logger.Error("Exception has occurred. " + ex.StackTrace);
                // Any other setup failure closes the input part and aborts flow threads.
                Close();
            }finally
            {
                _isPrepared = true;
                // Measured without forcing a collection, so the baseline includes uncollected
                // garbage.
                _maxTotalMemory = GC.GetTotalMemory(false);
                _maxWorkingSet = Process.GetCurrentProcess().WorkingSet64;
                _maxPrivateWorkingSet = Process.GetCurrentProcess().PrivateMemorySize64;

                //マージンを持たせる
                _maxTotalMemory = _maxTotalMemory * 2;
                _maxWorkingSet = _maxWorkingSet * 2;
                _maxPrivateWorkingSet = _maxPrivateWorkingSet * 2;
            }
        }

        /// <summary>
        /// Jobの追加
        /// </summary>
        /// <param name="uid">Job識別子</param>
        /// <param name="inputFullFileName">受信ファイルのパス</param>
        public void AddJob(string uid, string inputFullFileName, string documentName,
            Dictionary<string, object> extentionInfoCollection = null)
        {
            Logger.Debug("AddJob:" + Thread.CurrentThread.Name);
            try
            {
                //　ドキュメント名が出力結果に記載された場合、処理が成功して出力されてしまうと誤認を招くため
                //　フロー開始前に「処理待ち」の表示を行う
                ClientPortalNotifier.Notify(Resources.String_Waiting, documentName);
                Logger.Debug("Waiting for preparing...");
                // Polls every 100 ms with no timeout until the constructor's finally block has
                // run.
                while (!_isPrepared)
                {
                    Thread.Sleep(100);
                }
                Logger.Debug("Prepared.");

                lock (_processingLockObject)
                {
                    // Registered before the flow is built, so IsProcessing and TryRestart on a
                    // finishing flow thread already see this job as busy.
                    _processingJobList.Add(uid);
                }
                //各Flow用にパーツを生成
                FlowPartsCreator creator = new FlowPartsCreator();
                // Rule sets are bound to this job's JobManager event handle; that handle is the
                // link between the flow and the pages delivered later.
                List<RuleSet> ruleSetList = creator.CreateRuleSetList(_jobManager.GetJobEventHandle(uid));
                // FlowController（Flowを実行する親分）のインスタンスを１つ生成
                FlowController flow = new FlowController(ruleSetList);
                // スレッドのパラメータを作成
                ExecuteFlowThreadParams flowParam = new ExecuteFlowThreadParams(flow, uid, documentName);
                // フローを動かす別スレッドを生成
                Thread thread = new Thread(ExecuteFlowThread);
                // スレッドの名前を定義
                thread.Name = "flowController.ExecuteFlowThread";
                // WindowsフォームアプリケーションでWindowsコントロールの作成することを宣言
                thread.SetApartmentState(ApartmentState.STA);
                // スレッドを実行
                thread.Start(flowParam);
                // Dictionary.Add throws on a uid that is already present; the catch below then
                // removes the uid from tracking and rethrows.
                lock (_processingLockObject)
                {
                    //処理中スレッドに追加
                    _processingFlowCollection.Add(uid, thread);
                    //処理中Flowに追加
                    _processingFlowControllerCollection.Add(uid, flow);
                }
                //ジョブ情報の追加
                _jobManager.AddJob(uid, inputFullFileName, documentName, extentionInfoCollection);
            }
            catch (RuleFileException ex)
            {
                // Tracking is undone before the exception goes back to the input part.
                RemoveProcessingList(uid);
                //RuleFileの或る一項目のパース失敗
                Logger.Debug("RuleFileException occurred. " + ex.Message);
                throw ex;
            }
            catch (Exception ex)
            {
                RemoveProcessingList(uid);
                Logger.Debug("Exception occurred. " + ex.Message + "\r\n" + ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Flow実行スレッド処理
        /// </summary>
        /// <param name="o">スレッド起動引数</param>
        private void ExecuteFlowThread(Object o)
        {
            //例外時にも使用するため、スコープ外に出す
            string documentName = "";
            // Stays null if the parameter cast fails; RemoveProcessingList ignores a null uid.
            String threadUid = null;
            try
            {
                ExecuteFlowThreadParams param = (ExecuteFlowThreadParams)o;
                FlowController flow = param.FlowController;
                threadUid = param.Uid;
                documentName = param.DocumentName;
                //フローを実行
                flow.ExecuteFlow(threadUid, documentName);

                // 非同期処理終了時に実施したい処理
                NotifyEndWorkflow(threadUid);
                // The flow is disposed and a full collection runs before TryRestart measures
                // memory, so this job's garbage does not count toward the thresholds.
                flow.Dispose();
                GC.Collect();

                // Reached only after a normal completion; failed or aborted flows never request a
                // restart.
                TryRestart();
            }
            catch (ThreadAbortException)
            {
                //スレッド中止では処理しない
            }
            catch (Exception ex)
            {
                // A failure in the flow or in the end-of-flow handling drops the job from tracking
                // and shows the user a cancellation message for the document.
                RemoveProcessingList(threadUid);
                NotifyErrorMessage(documentName, Resources.String_JobCanceled);
                Logger.Error(ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        // 指定した文字列を設定してエラーメッセージを通知する
        private void NotifyErrorMessage(string jobName, string messageFormat)
        {
            string uid = "";
            // messageFormat must contain a {0} placeholder, which receives jobName.
            string message = string.Format(messageFormat, jobName);
            ClientPortalNotifier.Info(uid, message);
        }

        /// <summary>
        /// 追加ページ
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="pageFile"></param>
        public void AddPageFile(string uid, string pageFile, 
            Dictionary<string, object> extentionInfoCollection = null)
        {
            try
            {
                _jobManager.AddPage(uid, pageFile, extentionInfoCollection);
            }
            catch (Exception ex)
            {
                // A failed page hand-off also drops the job from tracking, then rethrows to the
                // caller.
                RemoveProcessingList(uid);
                Logger.Debug("Exception occurred. " + ex.Message + "\r\n" + ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// JOB終了要求
        /// </summary>
        /// <param name="uid">Job識別子</param>
        public void EndJob(string uid, Dictionary<string, object> extentionInfoCollection = null)
        {
            Logger.Debug("EndJob Called");
            try
            {
                // The job list entry is removed only after JobManager accepts the end; the thread
                // entry remains until the flow finishes.
                _jobManager.EndJob(uid, extentionInfoCollection);
                lock (_processingLockObject)
                {
                    _processingJobList.Remove(uid);
                }
            }
            catch (Exception ex)
            {
                RemoveProcessingList(uid);
                Logger.Debug("Exception occurred. " + ex.Message + "\r\n" + ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// JOBキャンセル
        /// </summary>
        /// <param name="uid"></param>
        public void CancelJob(string uid, Dictionary<string, object> extentionInfoCollection = null)
        {
            Logger.Debug("CancelJob Called");

            try
            {
                lock (_processingLockObject)
                {
                    // Lookup and cancellation happen under the lock, so NotifyEndWorkflow cannot
                    // remove the controller between the check and the call.
                    if (_processingFlowControllerCollection.ContainsKey(uid))
                    {
                        FlowController flow = _processingFlowControllerCollection[uid];
                        //フローをキャンセル
                        flow.CancelFlow();
                    }
                    else
                    {
                        Logger.Debug("_processingFlowControllerCollection nothing");
                    }
                }

                _jobManager.CancelJob(uid, extentionInfoCollection);
                lock (_processingLockObject)
                {
                    _processingJobList.Remove(uid);
                }
            }
            catch (Exception ex)
            {
                RemoveProcessingList(uid);
                Logger.Debug("Exception occurred. " + ex.Message + "\r\n" + ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// JOBフロー終了後の処理を行います。
        /// </summary>
        /// <param name="uid">JOB識別子</param>
        public void NotifyEndWorkflow(string uid)
        {
            Logger.Debug("NotifyEndWorkflow　Start");
            // Waits for JobManager to report the job's end before reading its final info.
            _jobManager.WaitForJobEnd(uid);

            JobInfo jobInfo = _jobManager.GetJobInfo(uid);
            _inputPart.OnFlowEnd(uid, jobInfo);

            // The job is deleted only after the input part has received its info.
            _jobManager.DeleteJob(uid);

            lock (_processingLockObject)
            {
                if (_processingFlowCollection.ContainsKey(uid))
                {
                    _processingFlowCollection.Remove(uid);
                }
                if (_processingFlowControllerCollection.ContainsKey(uid))
                {
                    _processingFlowControllerCollection.Remove(uid);
                }
            }
            Logger.Debug("NotifyEndWorkflow　End");

        }

        /// <summary>
        /// すべてのFlowが終了しているかを確認する
        /// </summary>
        /// <returns></returns>
        public bool IsProcessing()
        {
            // Both collections are checked because EndJob empties the job list while the flow
            // thread may still be running.
            if (_processingJobList.Count > 0 || _processingFlowCollection.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 終了時の処理
        /// </summary>
        public void Close()
        {
            if (_inputPart != null)
            {
                // Passes true here, while TryRestart passes false and treats the returned value as
                // whether the input part was idle.
                _inputPart.Close(true);
            }

            //Threadを抜ける（中止するスレッドが一覧を更新できるよう、写しを回す）
            Dictionary<string, Thread> processingFlowCollection;
            lock (_processingLockObject)
            {
                processingFlowCollection = new Dictionary<string, Thread>(_processingFlowCollection);
            }
            foreach (var p in processingFlowCollection)
            {
                // Each aborted thread gets a ThreadAbortException, which ExecuteFlowThread
                // swallows.
                p.Value.Abort();
            }

        }


        // メモリ使用量が起動時の2倍以上に増えた場合、処理中のジョブがなければ再起動を要求する
        private void TryRestart()
        {
            // Forces a collection first, so only live managed memory is compared.
            long totalMemory = GC.GetTotalMemory(true);
            long currentWorkingSet = Process.GetCurrentProcess().WorkingSet64;
            long currentPrivateWorkingSet = Process.GetCurrentProcess().PrivateMemorySize64;

            // Any one measure reaching its threshold is enough. For example, with a 120 MB
            // working-set threshold, 125 MB triggers a restart attempt even if the other two are
            // below their limits.
            if (totalMemory >= _maxTotalMemory || currentWorkingSet >= _maxWorkingSet || currentPrivateWorkingSet >= _maxPrivateWorkingSet)
            {
                // A restart is attempted only when no job is still receiving input and no flow
                // thread is registered.
                if (_processingJobList.Count == 0 && _processingFlowCollection.Count == 0)
                {
                    bool isIdle = true;
                    //再起動要求を排他制御
                    lock (_lockObject)
                    {
                        isIdle = true;
                        if (_inputPart != null)
                        {
                            // Close(false) returning false means a new job arrived while closing,
                            // so the restart is skipped.
                            isIdle = _inputPart.Close(false);
                        }
                        if (isIdle)
                        {
                            // After the first request, _inputPart is null, so later flow threads
                            // only log instead of sending a second request.
                            if (_inputPart != null)
                            {
                                _inputPart = null;
                                Logger.Debug("Send restart request.");
                                RestartNotifier.SendRequest();
                            }
                            else
                            {
                                Logger.Debug("Restart request was already sent.");
                            }
                        }
                        else
                        {
                            Logger.Debug("Pass up sending restart request because a new job is started while closing.");
                        }
                    }
                }
                else
                {
                    Logger.Debug("Pass up sending restart request.");
                }
            }
        }

        /// <summary>
        /// Removes the uid from the job list and the thread map under the lock; a null uid is
        /// ignored.
        /// </summary>
        private void RemoveProcessingList(string uid)
        {
            if(uid != null)
            {
                lock (_processingLockObject)
                {
                    _processingJobList.Remove(uid);
                    if (_processingFlowCollection.ContainsKey(uid))
                    {
                        _processingFlowCollection.Remove(uid);
                    }
                }
            }
        }
    }


    /// <summary>
    /// Flow起動時のパラメーター
    /// </summary>
    class ExecuteFlowThreadParams
    {

        /// <summary>
        /// Thread.Start passes a single object, so the controller, uid and document name are
        /// bundled here for ExecuteFlowThread.
        /// </summary>
        internal ExecuteFlowThreadParams(FlowController flowContloller, string uid, string documentName)
        {
            FlowController = flowContloller;
            Uid = uid;
            DocumentName = documentName;
        }

        public FlowController FlowController { get; set; }
        public string Uid { get; set; }

        public string DocumentName { get; set; }
    }

}

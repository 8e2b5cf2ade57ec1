/*
 * Runs a once-per-second watchdog over pending print jobs. Other threads queue events through
 * AddJobEventWork into a locked work list, and each pass moves them into the monitor's own list.
 * There a job's newest event replaces its older entry, and cancel or enddocpost removes it. A job
 * kept longer than the configured timeout is dropped and a cancel is sent for it through
 * PrintDataSender. After StopMonitorThread both lists are cleared and the supplied
 * ManualResetEvent is set, so the owner can wait for the thread to end.
 */
using System;
using System.Collections;
using System.Runtime.Serialization.Json;
using System.Threading;
using Ralvirix.Pslib.Util;

namespace Ralvirix.ClientPortal.RPSLibService
{
    /// <summary>
    /// One tracked job: its id, last event, the submit time carried into a cancel, and inittime,
    /// set when the entry is created and used to measure its age.
    /// </summary>
    public class MonitorJobEventInfo
    {
        public UInt32 jobid;
        public string @event;
        public SYSTEMTIME Submitted;
        public DateTime inittime;
    }

    class PrintDataMonitor
    {
        private ManualResetEvent _doneMonitorEvent;
        private PrintDataSender _datasender;
        /// <summary>
        /// No lock guards this list. The loop avoids changing it during enumeration by collecting
        /// ids first and removing them afterwards.
        /// </summary>
        private ArrayList _MonitorJobEventList;
        private ArrayList _MonitorJobEventListWork;
        private bool _bLoop;
        /// <summary>
        /// Seconds, read once at construction; 180 when no config value is available.
        /// </summary>
        private UInt32 _timeout;

        public PrintDataMonitor(ManualResetEvent doneEvent,PrintDataSender pds)
        {
            _doneMonitorEvent = doneEvent;
            _datasender = pds;
            _MonitorJobEventList = new ArrayList();
            _MonitorJobEventListWork = new ArrayList();
            _bLoop = true;
            _timeout = CommonPath.ConfigTimeout();
        }

        public void PrintDataMonitorThread()
        {
            // Reused across passes and cleared after each batch.
            ArrayList CancelEventList = new ArrayList();
            while (_bLoop)
            {
                DateTime dtStartTime = DateTime.Now;

                if (0 < _MonitorJobEventList.Count)
                {
                    //アプリからのメッセージがキャンセルEventが来ないままタイムアウトした場合、REST側へキャンセルを送る
                    foreach (MonitorJobEventInfo info in _MonitorJobEventList)
                    {
                        if (IsTimeoutJobEvent(info))
                        {
                            // Only ids are collected because removing from an ArrayList while
                            // foreach enumerates it throws InvalidOperationException.
                            CancelEventList.Add(info.jobid);
                        }
                    }

                    if (0 < CancelEventList.Count)
                    {
                        SYSTEMTIME _dummyTime = new SYSTEMTIME();
                        foreach (UInt32 jobid in CancelEventList)
                        {
                            int index;
                            // The submit time is looked up before RemoveJobEvent deletes the
                            // entry, so the cancel message can carry it.
                            if (-1 != (index = GetJobEventIndex(jobid)))
                            {
                                MonitorJobEventInfo mji = (MonitorJobEventInfo)_MonitorJobEventList[index];
                                _dummyTime = mji.Submitted;
                            }
                            // Removing before sending means the job can't be cancelled again in
                            // the next pass.
                            RemoveJobEvent(jobid);
                            Logger.DebugLogger(String.Format("SendCancelEvent : JobID = {0}",jobid));
                            _datasender.SendCancelEvent(jobid, _dummyTime);
                        }
                        CancelEventList.Clear();
                    }

                }

                //Thread内でリストを変更すると不整合の原因になるので、作業リストに溜めて別スレッドで移動させる。
                MoveJobEventData();

                //スレッド処理終了時間
                double spansec = 1000d - (DateTime.Now - dtStartTime).TotalMilliseconds;
                // Sleeps for the rest of the 1000 ms slot: a pass of 120 ms is followed by 880 ms
                // of sleep, and a pass over a second goes straight to the next.
                if (0 < spansec)
                {
                    System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(spansec));
                }
            }
            _MonitorJobEventList.Clear();
            lock (_MonitorJobEventListWork.SyncRoot)
            {
                _MonitorJobEventListWork.Clear();
            }

            // Set only after both lists are emptied, so a waiter sees the monitor fully stopped.
            _doneMonitorEvent.Set();
        }

        public void StopMonitorThread()
        {
            // _bLoop is checked at the top of each pass, so the thread stops within about one
            // second.
            _bLoop = false;
        }

        public void MoveJobEventData()
        {
            lock (_MonitorJobEventListWork.SyncRoot)
            {
            // The count is fixed under the lock, so no producer can add in between. Removing index
            // 0 that many times drops exactly the entries just processed.
            int listcount = _MonitorJobEventListWork.Count;

            for (int i = 0; i < listcount; i++)
            {
                MonitorJobEventInfo jobinfo = (MonitorJobEventInfo)_MonitorJobEventListWork[i];

                // Events are applied in queue order, so for a job with several queued events the
                // last one decides whether it stays tracked.
                AddJobEvent(jobinfo.jobid, jobinfo.@event, jobinfo.Submitted);
            }

            for (int i = 0; i < listcount; i++)
            {
                _MonitorJobEventListWork.RemoveAt(0);
            }

            return;
            }
        }

        public void AddJobEventWork(UInt32 jobid, string @event, SYSTEMTIME Submitted)
        {
            MonitorJobEventInfo info = new MonitorJobEventInfo();
            info.jobid = jobid;
            info.@event = @event;
            info.Submitted = Submitted;
            info.inittime = DateTime.Now;
            // This is the same SyncRoot lock that MoveJobEventData and the shutdown path take, so
            // adds never interleave with a move.
            lock (_MonitorJobEventListWork.SyncRoot)
            {
                _MonitorJobEventListWork.Add(info);
            }

        }

        public void AddJobEvent(UInt32 jobid, string @event, SYSTEMTIME Submitted)
        {
            // A restartjobinfo event is ignored entirely and doesn't even remove an existing entry
            // for that job id.
            if (String.Compare("restartjobinfo", @event, true) == 0)
            {
                return;
            }

            // Dropping the earlier entry first keeps each job id at most once in the list and
            // restarts its timeout from now.
            if (IsFindJob(jobid))
            {
                RemoveJobEvent(jobid);
            }

            // The comparisons ignore case. cancel or enddocpost ends tracking: the old entry is
            // already removed and no new one is added.
            if (
                (String.Compare("cancel", @event, true) == 0) ||
                (String.Compare("enddocpost", @event, true) == 0)
            )
            {
                return;
            }

            MonitorJobEventInfo info = new MonitorJobEventInfo();
            info.jobid = jobid;
            info.@event = @event;
            info.Submitted = Submitted;
            info.inittime = DateTime.Now;
            _MonitorJobEventList.Add(info);

        }

        public void RemoveJobEvent(UInt32 jobid)
        {
            int index;
            if (-1 == (index = GetJobEventIndex(jobid)))
            {
                return;
            }

            _MonitorJobEventList.RemoveAt(index);
        }

        public bool IsFindJob(UInt32 jobid)
        {
            int index;
            if (-1 == (index = GetJobEventIndex(jobid)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Linear search that returns the position of the first match, or -1 when the job isn't
        /// tracked.
        /// </summary>
        public int GetJobEventIndex(UInt32 jobid)
        {
            int index = 0;
            foreach (MonitorJobEventInfo info in _MonitorJobEventList)
            {
                if (info.jobid == jobid)
                {
                    return index;
                }

                index++;
            }

            return -1;

        }

        public bool IsTimeoutJobEvent(MonitorJobEventInfo mji)
        {
            // The comparison is strict: with the default of 180, a job times out once more than
            // 180 seconds have passed since inittime.
            if (_timeout < (DateTime.Now - mji.inittime).TotalSeconds)
            {
                return true;
            }

            return false;
        }
    }
}

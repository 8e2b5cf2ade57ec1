/*
 * Relays page-added, job-ended and job-cancelled notices to whatever has subscribed to its three
 * events. Execute hands this object to the dialog's Initialize. Each Notify method does nothing
 * when its event has no subscriber.
 */
using Ralvirix.ClientPortal.Workflow;
namespace Ralvirix.ClientPortal.PrintDialogParts
{
    /// <summary>
    /// PrintDialogインスタンスからの各通知を受け取るイベントハンドラクラス
    /// </summary>
    public class JobEventHandler
    {
        /// <summary>
        /// ページが追加されたイベント
        /// </summary>
        public event AddPageEventDelegate PageAddedEvent;

        /// <summary>
        /// ジョブが終了したイベント
        /// </summary>
        public event EndJobEventDelegate JobEndEvent;

        /// <summary>
        /// ジョブがキャンセルされたイベント
        /// </summary>
        public event CancelJobEventDelegate JobCancelEvent;

        /// <summary>
        /// ページが追加されたことを通知する
        /// </summary>
        /// <param name="pageNumber"></param>
        public void NotifyPageAdded(int pageNumber)
        {
            // With no subscriber the page number is dropped rather than queued; buffering until
            // the dialog is ready is done by the caller.
            if (PageAddedEvent != null)
            {
                PageAddedEvent(pageNumber);
            }
        }

        /// <summary>
        /// ジョブが終了したことを通知する
        /// </summary>
        /// <param name="jobInfo"></param>
        public void NotifyJobEnd(JobInfo jobInfo)
        {
            // The job object is passed through unchanged to every subscribed handler.
            if (JobEndEvent != null)
            {
                JobEndEvent(jobInfo);
            }
        }

        /// <summary>
        /// ジョブがキャンセルされたことを通知する
        /// </summary>
        public void NotifyJobCancel()
        {
            if (JobCancelEvent != null)
            {
                JobCancelEvent();
            }
        }
    }
}

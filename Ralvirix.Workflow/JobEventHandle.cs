/*
 * Relays job lifecycle notifications to subscribers: JobManager calls the Notify methods, and
 * FlowPartsCreator attaches every condition and action part to all four events. Each Notify
 * invokes the handlers synchronously, in subscription order, and does nothing when none are
 * attached. An exception thrown by a handler propagates to whoever called Notify.
 */
namespace Ralvirix.ClientPortal.Workflow
{
    public class JobEventHandle
    {
        public event JobAddedEventHandler JobAdded;
        public void NotifyJobAdded(JobInfo jobInfo)
        {
            if (JobAdded != null)
            {
                JobAdded(jobInfo);
            }
        }
        public event PageAddedEventHandler PageAdded;
        public void NotifyPageAdded(int pageNumber)
        {
            if (this.PageAdded != null)
            {
                this.PageAdded(pageNumber);
            }
        }
        public event JobEndEventHandler JobEnd;
        public void NotifyJobEnd()
        {
            if (JobEnd != null)
            {
                JobEnd();
            }
        }
        public event JobCancelEventHandler JobCancel;
        public void NotifyJobCancel()
        {
            if (JobCancel != null)
            {
                JobCancel();
            }
        }
        
    }
}

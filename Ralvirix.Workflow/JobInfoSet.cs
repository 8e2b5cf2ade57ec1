/*
 * Bundles one job's JobInfo, its event handle and an end event that starts unsignalled. JobManager
 * signals the event on end or cancel and waits on it in WaitForJobEnd, and Dispose closes it when
 * the job is deleted.
 */
using System;
using System.Threading;

namespace Ralvirix.ClientPortal.Workflow
{
    class JobInfoSet : IDisposable
    {
        
        private AutoResetEvent _autoResetEndJob = new AutoResetEvent(false);
        internal JobInfo JobInfo { get; set; }
        internal JobEventHandle JobEventHandle { get; set; }
        internal AutoResetEvent AutoResetEvent 
        {
            get
            {
                return _autoResetEndJob;
            }
            set
            {
                _autoResetEndJob = value;
            }
        }
        public void Dispose()
        {
            _autoResetEndJob.Close();
        }
    }
}

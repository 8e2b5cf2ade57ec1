using System;
using System.Collections.Generic;
using System.Threading;
using Ralvirix.Pslib.Util;

namespace Ralvirix.ClientPortal.Workflow
{
    /// <summary>
    /// Abstract Class for action part of workflow
    /// the subclasses need to override Prepare(), Initialize(), Close(), Execute()
    /// </summary>
    public abstract class ActionPart : IActionPart, IDisposable
    {
        /// <summary>
        /// Scope of this Action part
        /// </summary>
        public ActionScope Scope { get; set; }
        /// <summary>
        /// Array of page numbers to action 
        /// </summary>
        public List<int?> Pages
        {
            get { return _pages; }
            set { _pages = value; }
        }
        /// <summary>
        /// Save the result object, used in next action part
        /// </summary>
        public object Result
        {
            get { return _result; }
            set { _result = value; }
        }
        /// <summary>
        /// Full path of rule xml
        /// </summary>
        public string OptionFilePath { get; set; }
        /// <summary>
        /// Infomation obtained from each action
        /// </summary>
        protected object _result;
        /// <summary>
        /// Job information
        /// </summary>
        public JobInfo JobInfo
        {
            get { return _jobInfo; }
            set { _jobInfo = value; }
        }
        /// <summary>
        /// Information of routed job.
        /// </summary>
        protected JobInfo _jobInfo;
        /// <summary>
        /// All target page numbers
        /// </summary>
        protected List<int?> _pages = new List<int?>();
        /// <summary>
        /// The number of pages which prepared by Preparation part.
        /// </summary>
        protected int _preparedPageNumber = 0;

        /// <summary>
        /// AutoResetEvent for waiting a new job.
        /// </summary>
        protected AutoResetEvent _autoEventAddJob = new AutoResetEvent(false);
        /// <summary>
        /// AutoResetEvent for waiting a new page.
        /// </summary>
        protected AutoResetEvent _autoEventAddPage = new AutoResetEvent(false);
        /// <summary>
        /// AutoResetEvent for waiting job end.
        /// </summary>
        protected AutoResetEvent _autoEventEndJob = new AutoResetEvent(false);
        /// <summary>
        /// Job End Flag
        /// </summary>
        protected bool _jobEnd = false;
        /// <summary>
        /// Job Cancel Flag
        /// </summary>
        protected bool _jobCancel = false;
        /// <summary>
        /// This part's id
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// This part's next id
        /// </summary>
        public int NextId { get; set; }
        /// <summary>
        /// If the action is end action
        /// </summary>
        public bool IsEnd { get; set; }

        /// <summary>
        /// Prepare nedeed values, object, and so on. Throw exception if something goes wrong.
        /// (this method is called only in a Action Manager Thread)
        /// </summary>
        /// <returns>true:succeeded false:failed</returns>
        /// <exception cref="System.InvalidOperationException">Preparation failed.</exception>
        public abstract bool Prepare();

        /// <summary>
        /// Processing to do just before an action . Throw exception if something goes wrong.
        /// </summary>
        /// <returns>true:succeeded false:failed</returns>
        /// <exception cref="System.InvalidOperationException">Initialization failed.</exception>
        public abstract bool Initialize();

        /// <summary>
        /// Processing to do after an action. Throw exception if something goes wrong.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Closing failed.</exception>
        public abstract void Close();

        /// <summary>
        /// Processing to perform some action.
        /// </summary>
        public abstract void Execute();

        /// <summary>
        /// This method handles the event which occures when a job is		
        /// added form a client.								
        /// </summary>
        /// <param name="jobInfo">Job information</param>		
        ///<remarks>									
        /// Override this method to do something.					
        ///</remarks>									
        public virtual void OnAddedJob(JobInfo jobInfo)
        {
            // The job is stored before the event is set, so a thread woken by _autoEventAddJob
            // already sees the new JobInfo.
            JobInfo = jobInfo;

            Logger.Debug("Job added.");

            try
            {
                // Set on a closed event throws. After Dispose, a late notification is dropped here
                // instead of failing the caller.
                _autoEventAddJob.Set();
            }
            catch
            {
                //Thread may not exsit
            }
        }

        /// <summary>
        /// This method handles the event which occures when a page is		
        /// added form a client.								
        /// </summary>
        /// <param name="pageNumber">page number of preparetion document</param>		
        ///<remarks>									
        /// Override this method to do something.					
        ///</remarks>									
        public virtual void OnAddedPage(int pageNumber)
        {
            // An AutoResetEvent collapses several Sets into one wake-up, so a waiter should read
            // this latest page number rather than count signals. Two quick pages may wake it only
            // once, with the value 2.
            _preparedPageNumber = pageNumber;
            try
            {
                _autoEventAddPage.Set();
            }
            catch
            {
                //Thread may not exsit
            }
        }

        /// <summary>
        /// This method handles the event which occures when a job is normally end.
        /// </summary>
        ///<remarks>
        /// Override this method to do something.
        ///</remarks>
        public virtual void OnEndJob()
        {
            // The flag is set before the events, so a woken thread already sees that the job
            // ended.
            _jobEnd = true;

            Logger.Debug("Job ended.");

            try
            {
                // The page event is set too, so a thread blocked waiting for the next page wakes
                // up and can notice the end instead of waiting forever.
                _autoEventAddPage.Set();
                _autoEventEndJob.Set();
            }
            catch
            {
                //Thread may not exsit
            }

        }

        /// <summary>
        /// This method handles the event which occures when a job is canceled.
        /// </summary>
        ///<remarks>
        /// Override this method to do something.
        ///</remarks>
        public virtual void OnCancelJob()
        {
            // As in OnEndJob, the flag is set before signalling, so a thread woken on either event
            // can tell a cancel from a normal end.
            _jobCancel = true;

            Logger.Debug("Job canceled.");

            try
            {
                _autoEventAddPage.Set();
                _autoEventEndJob.Set();
            }
            catch
            {
                //Thread may not exsit
            }
        }

        /// <summary>
        /// This method close  AutoResetEvent.
        /// </summary>
        public void Dispose()
        {
            // After these closes the On* handlers still return normally, because their Set calls
            // are caught.
            _autoEventAddJob.Close();
            _autoEventAddPage.Close();
            _autoEventEndJob.Close();
        }
    }
}

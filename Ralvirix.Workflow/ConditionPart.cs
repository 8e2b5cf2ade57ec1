using System;
using System.Collections.Generic;
using System.Threading;
using Ralvirix.Pslib.Util;

namespace Ralvirix.ClientPortal.Workflow
{
	/// <summary>
	/// Abstract Class for condition part of workflow
	/// the subclasses need to override Prepare(), Initialize(), Close(), Judge()
	/// </summary>
	public abstract class ConditionPart : IConditionPart, IDisposable
	{
		/// <summary>
		/// Verified string value.
		/// </summary>
		public string Value
		{
			get;
			set;
		}

		/// <summary>
		/// detail of type
		/// </summary>
		public string TypeDetail
		{
			get;
			set;
		}

		/// <summary>
		/// Operator.
		/// </summary>
		public ConditionOperator Operator
		{
			get;
			set;
		}

		/// <summary>
		/// Scope of this Condition part
		/// </summary>
		public ConditionScope Scope
		{
			get;
			set;
		}

		/// <summary>
		/// Array of page numbers to judge 
		/// </summary>
		public List<int?> Pages
		{
			get { return _pages; }
			set { _pages = value; }
		}

		/// <summary>
		/// If return immediately 
		/// </summary>
		public bool IsReturnImmediately
		{
			get;
			set;
		}

		/// <summary>
		/// Array of page numbers to judge 
		/// </summary>
		public List<int?> HitPages
		{
			get { return _hitPages; }
			set { _hitPages = value; }
		}
		/// <summary>
		/// Save the result of condition
		/// </summary>
		protected List<int?> _hitPages;
		/// <summary>
		/// Save the result object, used in Action Part
		/// </summary>
		public object Result
		{
			get { return _result; }
			set { _result = value; }
		}
		/// <summary>
		/// Save the result of condition
		/// </summary>
		protected object _result;

		/// <summary>
		/// Full path of rule xml
		/// </summary>
		public string OptionFilePath { get; set; }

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
		/// The number of pages which prepared by preparetion part.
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
		/// Prepare nedeed values, object, and so on. Throw exception if something goes wrong.
		/// </summary>
		public abstract void Prepare();
		/// <summary>
		/// Processing to do just before an action . Throw exception if something goes wrong.
		/// </summary>
		public abstract void Initialize();
		/// <summary>
		/// Processing to do after an action. Throw exception if something goes wrong.
		/// </summary>
		public abstract void Close();
		/// <summary>
		/// Processing to perform some action.
		/// </summary>
		public abstract bool Judge();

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
			// Stored before the event is set, so a thread woken by _autoEventAddJob sees this job.
			this.JobInfo = jobInfo;
			try
			{
				// Set on a closed event throws, so notifications arriving after Dispose are
				// dropped here.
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
			// Several Sets before a wait collapse into one wake-up of the AutoResetEvent. The
			// waiter should therefore use this latest page number, not count signals.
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
			// Set before signalling, so the woken thread sees the end.
			_jobEnd = true;
			try
			{
				// The page event is set too, so a thread waiting for another page wakes up and can
				// stop.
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
			// Set before signalling, so a woken thread can tell a cancel from a normal end.
			_jobCancel = true;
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
			// Later On* calls still return normally, since their Set calls are caught.
			_autoEventAddJob.Close();
			_autoEventAddPage.Close();
			_autoEventEndJob.Close();
		}
	}
}

/*
 * Forwards print job data from a shared DataManager queue to a mail slot on a worker thread. Items
 * are held back while the slot cannot be opened and replayed once it can. StartPluginThread is the
 * thread body: it starts a PrintDataMonitor thread, waits for queued PrintDataAnalyzer items,
 * reports each head item to the monitor, and writes it to the slot, dequeuing it only on success.
 * When the slot is unavailable, items move to a local restart queue. SetRestartJobInfo later
 * prunes cancelled or missing jobs and splices the rest back in front of SendDataQueue.
 * StopPluginThread ends the loop, and the done event reports completion.
 */
using System;
using System.Collections;
using System.Net.Mail;
using System.Drawing.Printing;
using System.Threading;


using System.IO;

using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Web;
using System.ServiceModel.Channels;
using Ralvirix.Pslib.Util;

namespace Ralvirix.ClientPortal.RPSLibService {
class PrintDataSender {
    /// <summary>
    /// Set as the last step of StartPluginThread, after leftover restart items are requeued and the
    /// slot is closed.
    /// </summary>
    private ManualResetEvent _doneSenderEvent;
    private String _mailslotname;
    private DataManager _datamanager;
    /// <summary>
    /// Cleared only by StopPluginThread and checked by every loop in StartPluginThread; the idle
    /// wait rechecks it at least every 20 seconds.
    /// </summary>
    private Boolean _bLoop = true;
    public PrintDataSender(String mailslotname, ManualResetEvent doneEvent, DataManager datamanager)
    {
        _mailslotname = mailslotname;
        _doneSenderEvent = doneEvent;
        _datamanager = datamanager;
        Ralvirix.Pslib.Util.Logger.DebugLogger(String.Format("Start send data wait. Port [{0}].",_mailslotname));
    }

	/// <summary>
	/// Blocks until _bLoop goes false, so it runs as a thread body.
	/// </summary>
	public void StartPluginThread(){
	
	MailSlotWriter sender = new MailSlotWriter();
    // IDs of jobs whose startdocpost was written but whose enddocpost or cancel was not yet
    // written.
    ArrayList startDocPostID = new ArrayList();
	// Document paths of jobs whose startdocpost was held back, used later to delete a cancelled
	// job's work files.
	ArrayList ProcessingJobInfos = new ArrayList();
	// Items taken off SendDataQueue while the mail slot could not be opened, kept in their
	// original order.
	Queue RestartData = new Queue();
	
	// Keys of held-back jobs whose enddocpost was also held, that is, jobs that finished while the
	// slot was down.
	ArrayList restartwaitIDs = new ArrayList();
	PrintDataMonitor pdmon;
	Thread Thr;
    // Handed to the monitor; at shutdown this thread waits up to 20 seconds on it, then closes it.
    ManualResetEvent monitorStart = new ManualResetEvent(false);

	// mail slot monitor
	pdmon = new PrintDataMonitor(monitorStart, this);
	Thr = new Thread(new ThreadStart(pdmon.PrintDataMonitorThread));
	Thr.Start();

	while(_bLoop){
		while(_bLoop){
			// Wakes when the DataManager signals or when items are already queued; a 20-second
			// timeout just rechecks _bLoop.
			if(_datamanager._doneSenderWaitvents.WaitOne(20000) || _datamanager.SendDataQueue.Count > 0)
				break;
		}
		// Keeps running while anything is pending, including held-back restart items when
		// SendDataQueue is empty.
		while(_datamanager.SendDataQueue.Count > 0 || RestartData.Count > 0){
			if(!_bLoop)
			{
				break;
			}
		
			// job event
			if (_datamanager.SendDataQueue.Count > 0)
			{
				// Reported before any send attempt, so an item that stays at the head is reported
				// again on each pass.
				PrintDataAnalyzer pd = _datamanager.SendDataQueue.Peek() as PrintDataAnalyzer;
				pdmon.AddJobEventWork(pd.JOBSTATUS.jobinfo1.JobId, 
										pd.JOBSTATUS.@event, 
										pd.JOBSTATUS.jobinfo1.Submitted);
            }
			
			// connection mail slot
			if (sender.Create(_mailslotname))
			{
			    // restart data send
				if(RestartData.Count > 0)
				{
					// Restart items are spliced into SendDataQueue before its head is read below,
					// so the rebuilt order is what gets sent. Both local lists are cleared
					// afterwards, whatever SetRestartJobInfo returned.
					SetRestartJobInfo(restartwaitIDs, RestartData, _datamanager, ProcessingJobInfos);
					restartwaitIDs.Clear();
					RestartData.Clear();
				}
			
				// queue count check
				if (_datamanager.SendDataQueue.Count > 0)
				{
                    PrintDataAnalyzer pd = _datamanager.SendDataQueue.Peek() as PrintDataAnalyzer;
									
					// mail print send
					if (sender.Write(pd.JOBDATA))
					{
							Ralvirix.Pslib.Util.Logger.DebugLogger(String.Format("Success send data. Port [{0}]. JobID = {1}. DataType = {2}. Page = {3}", _mailslotname,
																												pd.JOBSTATUS.jobinfo1.JobId, 
																												pd.JOBSTATUS.@event, 
																												pd.JOBSTATUS.jobinfo1.PagesPrinted));
							
							// Dequeued only after a successful write; on failure the item stays at
							// the head and is retried on the next pass.
							_datamanager.SendDataQueue.Dequeue();
							
							if(String.Compare(pd.JOBSTATUS.@event, "startdocpost", true) == 0)
							{
								startDocPostID.Add(pd.JOBSTATUS.jobinfo1.JobId);
							}
							else if((String.Compare(pd.JOBSTATUS.@event, "enddocpost", true) == 0) || (String.Compare(pd.JOBSTATUS.@event, "cancel", true) == 0))
							{
								startDocPostID.Remove(pd.JOBSTATUS.jobinfo1.JobId);
								
								// Reached only if StopPluginThread ran during this pass; leaves
								// the send loop once no started job remains open.
								if(!_bLoop && startDocPostID.Count == 0)
								{
									break;
								}	
							}
					}
					else
					{
                        Ralvirix.Pslib.Util.Logger.DebugLogger(String.Format("Error send data. Port [{0}]. JobID = {1}. DataType = {2}. ", _mailslotname, pd.JOBSTATUS.jobinfo1.JobId, pd.JOBSTATUS.@event));
						
					}
                }
				// The slot is opened and closed around each single item.
				sender.Close();
				
			}
			else
			{
				if (_datamanager.SendDataQueue.Count > 0)
				{
                    PrintDataAnalyzer pd = _datamanager.SendDataQueue.Peek() as PrintDataAnalyzer;
									
					if(String.Compare(pd.JOBSTATUS.@event, "enddocpost", true) == 0)
					{
						// Key is the job ID, an underscore, then the submit time as a four-digit
						// year and two-digit month, day, hour, minute and second, e.g. job 7 gives
						// "7_" followed by 14 digits. SetRestartJobInfo builds the same key to
						// match items.
						restartwaitIDs.Add(String.Format("{0}_{1:0000}{2:00}{3:00}{4:00}{5:00}{6:00}",
															pd.JOBSTATUS.jobinfo1.JobId,
															pd.JOBSTATUS.jobinfo1.Submitted.wYear,
															pd.JOBSTATUS.jobinfo1.Submitted.wMonth,
															pd.JOBSTATUS.jobinfo1.Submitted.wDay,
															pd.JOBSTATUS.jobinfo1.Submitted.wHour,
															pd.JOBSTATUS.jobinfo1.Submitted.wMinute,
															pd.JOBSTATUS.jobinfo1.Submitted.wSecond)
															);
					}
					else if(String.Compare(pd.JOBSTATUS.@event, "startdocpost", true) == 0)
					{
                        ProcessingJobInfo pro = new ProcessingJobInfo();
                        pro.jobid=pd.JOBSTATUS.jobinfo1.JobId;
						pro.documentpath=pd.JOBSTATUS.documentpath;
						ProcessingJobInfos.Add(pro);
					}
					
					// Every held item goes to RestartData, whatever its event, so nothing is
					// dropped while the slot is down.
					RestartData.Enqueue(pd);
					_datamanager.SendDataQueue.Dequeue();
					
				}
				else
				{
					// Nothing left to hold: pause half a second before trying to open the slot
					// again.
					Thread.Sleep(500);
				}
			}
        }
        // Reset so the next idle wait blocks until the DataManager signals again.
        _datamanager._doneSenderWaitvents.Reset();
	}
    
    // mail slot monitor 
    pdmon.StopMonitorThread();
    if (!monitorStart.WaitOne(20000))
    {
        monitorStart.Set();
    }
	monitorStart.Close();
	
	// Items still held at shutdown go to the back of SendDataQueue, after anything queued
	// meanwhile, so they remain queued.
	while(RestartData.Count > 0)
	{
        PrintDataAnalyzer pd = RestartData.Dequeue() as PrintDataAnalyzer;
		// send que
		_datamanager.SendDataQueue.Enqueue(pd);
	}
	sender.Close();
	_doneSenderEvent.Set();
	}
	
	/// <summary>
	/// Only clears the flag. StartPluginThread notices it at its next check and reports completion
	/// through the done event.
	/// </summary>
	public void StopPluginThread(){
	_bLoop = false;
	}

	/// <summary>
	/// Requires a non-empty restartdataque, since Peek throws otherwise; the caller only calls it
	/// when RestartData has items. restartjobid holds keys of held jobs that ended. The method
	/// decides which held jobs survive and rewrites SendDataQueue with them in front of what was
	/// queued meanwhile.
	/// </summary>
	private Boolean SetRestartJobInfo(ArrayList restartjobid, Queue restartdataque, DataManager datamanager, ArrayList processingjobinfo)
	{
		PrintDataAnalyzer pd = restartdataque.Peek() as PrintDataAnalyzer;
		// A leading restartjobinfo item is dropped so it is neither classified nor re-sent with
		// the held jobs.
		if(String.Compare(pd.JOBSTATUS.@event, "restartjobinfo", true) == 0)
		{
			 restartdataque.Dequeue();
		}
		
		ArrayList leavejobid = new ArrayList();
		ArrayList deletejobid = new ArrayList();
		
		
		// A startdocpost whose document file exists marks its job to keep. A missing file or a
		// cancel marks it for deletion and drops it from the ended list. A cancel also removes the
		// job's work files and processing record.
		foreach (PrintDataAnalyzer pde in restartdataque)
		{
			String jobkey = String.Format("{0}_{1:0000}{2:00}{3:00}{4:00}{5:00}{6:00}",
													pde.JOBSTATUS.jobinfo1.JobId,
													pde.JOBSTATUS.jobinfo1.Submitted.wYear,
													pde.JOBSTATUS.jobinfo1.Submitted.wMonth,
													pde.JOBSTATUS.jobinfo1.Submitted.wDay,
													pde.JOBSTATUS.jobinfo1.Submitted.wHour,
													pde.JOBSTATUS.jobinfo1.Submitted.wMinute,
													pde.JOBSTATUS.jobinfo1.Submitted.wSecond);
			
			if(String.Compare(pde.JOBSTATUS.@event, "startdocpost", true) == 0)
			{
				if(File.Exists(pde.JOBSTATUS.documentpath) != true)
				{
					deletejobid.Add(jobkey);
					restartjobid.Remove(jobkey);
				}else
				{
					leavejobid.Add(jobkey);
				}
			}else if(String.Compare(pde.JOBSTATUS.@event, "cancel", true) == 0)
			{
				deletejobid.Add(jobkey);
				restartjobid.Remove(jobkey);
				
				DeleteWorkFiles(pde, processingjobinfo);
				RemoveProcessingJobInfo(processingjobinfo, pde.JOBSTATUS.jobinfo1.JobId);
			}
		}
		
		// Iterates a copy because restartjobid changes inside the loop. Ended jobs without an
		// existing start document are deleted.
		ArrayList exceptjobid = new ArrayList(restartjobid);
		foreach (String keyleavejobid in exceptjobid)
		{
			if(!leavejobid.Contains(keyleavejobid))
			{
				deletejobid.Add(keyleavejobid);
				restartjobid.Remove(keyleavejobid);
			}
		}
		
		// No held job completed: only items of started, undeleted jobs are put back, ahead of
		// SendDataQueue's current items. All other held items are dropped.
		if(restartjobid.Count == 0)
		{
			if(restartdataque.Count > 0)
			{
				// Held reset while SendDataQueue is cleared and refilled, then set again.
				datamanager._doneRestartWaitvents.Reset();
				Queue newdata = new Queue(datamanager.SendDataQueue);
				datamanager.SendDataQueue.Clear();
                foreach (PrintDataAnalyzer p in restartdataque)
				{
                    String jobkey = String.Format("{0}_{1:0000}{2:00}{3:00}{4:00}{5:00}{6:00}",
                                                            p.JOBSTATUS.jobinfo1.JobId,
                                                            p.JOBSTATUS.jobinfo1.Submitted.wYear,
                                                            p.JOBSTATUS.jobinfo1.Submitted.wMonth,
                                                            p.JOBSTATUS.jobinfo1.Submitted.wDay,
                                                            p.JOBSTATUS.jobinfo1.Submitted.wHour,
                                                            p.JOBSTATUS.jobinfo1.Submitted.wMinute,
                                                            p.JOBSTATUS.jobinfo1.Submitted.wSecond);
					if(!deletejobid.Contains(jobkey))
					{
						if(leavejobid.Contains(jobkey))
						{
							datamanager.SendDataQueue.Enqueue(p);
						}
					}
				}
				foreach (PrintDataAnalyzer p in newdata)
				{
					datamanager.SendDataQueue.Enqueue(p);
				}
				datamanager._doneRestartWaitvents.Set();
			}
			return true;
		}
		
		Queue tmp1 = new Queue();
		Queue tmp2 = new Queue();
		
		// A header item carrying the user name and the number of completed held jobs goes first in
		// the rebuilt batch.
		PrintDataAnalyzer pdinfo = new PrintDataAnalyzer(_datamanager._pluginname);
		if(!pdinfo.SetRestartJobInfoObject(_datamanager._username, (UInt32)restartjobid.Count))
		{
                // Returns without touching SendDataQueue.
                return false;
		}

		tmp2.Enqueue(pdinfo);
		// Each completed job's items from its startdocpost on go to tmp2. Items of other jobs stay
		// queued unless that job is deleted. Example: held A-start, B-start, A-end with A
		// completed gives tmp2 A-start and A-end, and the queue keeps B-start.
		foreach (String jobkey in restartjobid)
		{
			Boolean match = false;
			Boolean check = true;
            foreach (PrintDataAnalyzer p in restartdataque)
			{
                String jobkeyun = String.Format("{0}_{1:0000}{2:00}{3:00}{4:00}{5:00}{6:00}",
														p.JOBSTATUS.jobinfo1.JobId,
														p.JOBSTATUS.jobinfo1.Submitted.wYear,
														p.JOBSTATUS.jobinfo1.Submitted.wMonth,
														p.JOBSTATUS.jobinfo1.Submitted.wDay,
														p.JOBSTATUS.jobinfo1.Submitted.wHour,
														p.JOBSTATUS.jobinfo1.Submitted.wMinute,
														p.JOBSTATUS.jobinfo1.Submitted.wSecond);
				
				if(jobkey.Equals(jobkeyun))
				{
					if(check && String.Compare(p.JOBSTATUS.@event, "startdocpost", true) == 0)
					{
						match = true;
					}
					if(match)
					{
						tmp2.Enqueue(p);
					}
				}else
				{
					if(deletejobid.Count == 0)
					{
						tmp1.Enqueue(p);
					}else
					{
						if(!deletejobid.Contains(jobkeyun))
						{
							tmp1.Enqueue(p);
						}
					}
				}
			}
			restartdataque.Clear();
			foreach (PrintDataAnalyzer p in tmp1)
			{
				restartdataque.Enqueue(p);
			}
			tmp1.Clear();
		}
		
		// Final order: header and completed jobs, then the remaining held items, then whatever
		// SendDataQueue already held.
		Queue batchtmp = new Queue();
		foreach (PrintDataAnalyzer p in tmp2)
		{
			batchtmp.Enqueue(p);
		}
		foreach (PrintDataAnalyzer p in restartdataque)
		{
			batchtmp.Enqueue(p);
		}
		datamanager._doneRestartWaitvents.Reset();
		foreach (PrintDataAnalyzer p in datamanager.SendDataQueue)
		{
			batchtmp.Enqueue(p);
		}
		datamanager.SendDataQueue.Clear();
		foreach (PrintDataAnalyzer p in batchtmp)
		{
			datamanager.SendDataQueue.Enqueue(p);
		}
		datamanager._doneRestartWaitvents.Set();
		return true;
	}

	/// <summary>
	/// Acts only on cancel items. For the first processing record with the same job ID, it deletes
	/// every file in the document's folder named after the document without extension plus an
	/// underscore, e.g. job_1.tmp for job.prn, then the document itself.
	/// </summary>
	public void DeleteWorkFiles(PrintDataAnalyzer pd, ArrayList processingjobinfo)
	{
		if(String.Compare(pd.JOBSTATUS.@event, "cancel", true) != 0)
		{
			return;
		}
		
		foreach (ProcessingJobInfo pro in processingjobinfo)
		{
			if(pro.jobid == (uint)pd.JOBSTATUS.jobinfo1.JobId)
			{
				try
				{
					String[] delFile = Directory.GetFiles( System.IO.Path.GetDirectoryName(pro.documentpath), System.IO.Path.GetFileNameWithoutExtension(pro.documentpath)  + "_" + "*");

                    foreach (String file in delFile)
                    {
                        if(File.Exists(file))
                        {
                            File.Delete(file);
                        }
                    }
					
					if(File.Exists(pro.documentpath))
					{
						File.Delete(pro.documentpath);
					}
					return;
				}
                catch (UnauthorizedAccessException e)
				{
                    // Each failure is logged and ends the search, so some of the job's files may
                    // remain.
                    Ralvirix.Pslib.Util.Logger.ErrorLogger(String.Format("Error status = {0}", e.ToString()));
                    break;
				}
				catch (ArgumentNullException e)
				{
                    Ralvirix.Pslib.Util.Logger.ErrorLogger(String.Format("Error status = {0}", e.ToString()));
                    break;
				}
				catch (ArgumentException e)
				{
                    Ralvirix.Pslib.Util.Logger.ErrorLogger(String.Format("Error status = {0}", e.ToString()));
                    break;
				}
				catch (PathTooLongException e)
				{
                    Ralvirix.Pslib.Util.Logger.ErrorLogger(String.Format("Error status = {0}", e.ToString()));
                    break;
				}
				catch (DirectoryNotFoundException e)
				{
                    Ralvirix.Pslib.Util.Logger.ErrorLogger(String.Format("Error status = {0}", e.ToString()));
                    break;
				}
				catch(IOException e)
				{
                    Ralvirix.Pslib.Util.Logger.ErrorLogger(String.Format("Error status = {0}", e.ToString()));
                    break;
                }
                catch (NotSupportedException e)
                {
                    Ralvirix.Pslib.Util.Logger.ErrorLogger(String.Format("Error status = {0}", e.ToString()));
                    break;
                }
                catch (Exception e)
                {
                    Ralvirix.Pslib.Util.Logger.ErrorLogger(String.Format("Error status = {0}", e.ToString()));
                    break;
				}
			}
		}
	}
	
	/// <summary>
	/// Removes only the first matching record. The break is required because removing from an
	/// ArrayList inside foreach makes the enumerator throw on its next step.
	/// </summary>
	public void RemoveProcessingJobInfo(ArrayList processingjobinfo, uint removejobid)
	{
		int i = 0;
		foreach (ProcessingJobInfo pro in processingjobinfo)
		{
			if(pro.jobid == removejobid)
			{
				processingjobinfo.RemoveAt(i);
				break;
			}
			i++;
		}
		return;
	}
	
	/// <summary>
	/// Returns false without handing anything to the DataManager if the cancel event object cannot
	/// be built.
	/// </summary>
	public Boolean SendCancelEvent(UInt32 jobid, SYSTEMTIME Submitted)
	{
		PrintDataAnalyzer pdinfo = new PrintDataAnalyzer(_datamanager._pluginname);
		
		if(!pdinfo.SetCancelJobInfoObject(_datamanager._username, jobid, Submitted))
		{
                return false;
		}
		_datamanager.SetJobData(pdinfo);
		return true;
	}
	
}
}

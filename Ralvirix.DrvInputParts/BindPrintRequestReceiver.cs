/*
 * Serves bind-print commands on a named pipe for the life of one background thread. Start
 * repeatedly opens a server end, waits for a client, and reads UTF-8 lines until the client
 * disconnects, answering each line with one ASCII reply line. Lines equal to the close or abort
 * request end the thread. Other lines are parsed by ConvertData and routed to the shared
 * BindPrintFilter, keyed by an id from CreateBindId. Replies are "1" for success, "0" for refusal
 * or failure, and "-2" for data that cannot be parsed.
 */
using System;
using System.Text;
using System.Threading;
using System.IO;
using System.IO.Pipes;
using System.Configuration;
using Ralvirix.Pslib.Util;
using System.Windows.Forms;
using System.Linq;

namespace Ralvirix.ClientPortal.DrvInputParts {
  class BindPrintRequestReceiver {
    public static readonly string PIPE_NAME = "com.ralvirix.gamelan.plugin.print.bindprint_app";
    private static readonly string BIND_ID_FORMAT = "ABJ_{0}{1}{2}";

    public void Start(object o)
    {
      try {
        BindPrintFilter bindPrintFilter = ((ThreadParams)o).bindPrintFilter;
        string userName = Environment.UserName;
        string parentID = ConfigurationManager.AppSettings["ParentID"];
        string parentProductName = Application.ProductName;
        bool closed = false;

        // A fresh server stream is created for each connection, because the using block disposes
        // it when the client disconnects. The outer loop ends only once a close or abort has been
        // accepted.
        do {
          using (NamedPipeServerStream nps = new NamedPipeServerStream(PIPE_NAME)) {
            Logger.Debug("[BindJob]pipename is " + PIPE_NAME);
            Logger.Debug("[BindJob]Watching bind print request...");
            nps.WaitForConnection();

            using (StreamReader sr = new StreamReader(nps, Encoding.UTF8)) {
              string request;
              while ((request = sr.ReadLine()) != null) {
                Logger.Debug("[BindJob]Bind Request: " + request);

                string resultToReturn = "";
                if (request == BindPrintConnector.REQUEST_CLOSE)
                {
                    // Receive close request.
                    Logger.Debug("[BindJob]Receive close request.");
                    // A plain close is refused with "0" while the filter still has work, so the
                    // caller keeps the thread alive and can retry later.
                    if (bindPrintFilter.IsProcessing())
                    {
                        resultToReturn = "0";
                    }
                    else
                    {
                        closed = true;  
                        resultToReturn = "1";
                    }
                }
                else if (request == BindPrintConnector.REQUEST_ABORT)
                {
                    Logger.Debug("[BindJob]Receive abort request.");
                    closed = true;
                    resultToReturn = "1";
                }
                else
                {
                    // ConvertData returns null for every parse failure, so all such failures are
                    // answered with "-2".
                    BindPrintInfo bindPrintInfo = ConvertData(request);
                    if (bindPrintInfo == null)
                    {
                        // Receive bind job request but bind print data is invalid.
                        Logger.Debug("[BindJob]Receive bind job request but data is invalid");
                        resultToReturn = "-2";
                    } 
                    else if (bindPrintInfo.@event.Equals("bindjob"))
                    {
                        // Receive BINDJOB request.
                        Logger.Debug("[BindJob]Receive BINDJOB request.");
                        string bindId = CreateBindId(bindPrintInfo);
                        bool success = bindPrintFilter.TryAplBindPrintStart(bindId, bindPrintInfo.jobcount);
                        if (success)
                        {
                            resultToReturn = "1";
                        }
                        else
                        {
                            resultToReturn = "0";
                        } 
                    }
                    else if (bindPrintInfo.@event.Equals("cancel"))
                    {
                        // Receive CANCEL request.
                        Logger.Debug("[BindJob]Receive CANCEL request.");
                        string bindId = CreateBindId(bindPrintInfo);
                        bool success = bindPrintFilter.CancelAplBindJob(bindId);
                        if (success)
                        {
                            resultToReturn = "1";
                        }
                        else
                        {
                            resultToReturn = "0";
                        } 
                    }
                    else if (bindPrintInfo.@event.Equals("changejobcount"))
                    {
                        // Receive CHANGEJOBCOUNT request.
                        Logger.Debug("[BindJob]Receive CHANGEJOBCOUNT request");
                        string bindId = CreateBindId(bindPrintInfo);
                        bool success = bindPrintFilter.ChangeAplBindJobCount(bindId, bindPrintInfo.jobcount);
                        if (success)
                        {
                            resultToReturn = "1";
                        }
                        else
                        {
                            resultToReturn = "0";
                        } 
                    }
                }

                try
                {
                    Logger.Debug(string.Format("[BindJob]Return result {0}", resultToReturn));
                    // Disposing this writer would also close nps, which the reader is still
                    // reading. An IOException from a client that has already disconnected is
                    // ignored, so the loop carries on.
                    var sw = new StreamWriter(nps, Encoding.ASCII);
                    sw.WriteLine(resultToReturn);
                    sw.Flush();
                }
                catch (IOException)
                {
                }

                // The reply has already been flushed before this break, so the client gets its
                // answer before the pipe is disposed.
                if (closed)
                {
                  break;
                }

              }
            }
          }
        } while (!closed);

        Logger.Debug("[BindJob]BindPrintRequestReceiverThread will be closed.");
      } catch (ThreadAbortException) {
      } catch (System.Exception ex) {
        Logger.Error("[BindJob]BindPrintRequestReceiverThread will be closed. " + ex.Message);
      }
    }

    /// <summary>
    /// Joins the process id, thread id and time with no separators; for example 1234, 56 and 789
    /// give "ABJ_123456789". A bindjob, cancel or changejobcount request must carry the same three
    /// values to address the same bind job.
    /// </summary>
    private static string CreateBindId(BindPrintInfo bindPrintInfo)
    {
      string bindId = string.Format(BIND_ID_FORMAT, bindPrintInfo.processId, bindPrintInfo.threadId, bindPrintInfo.time);

      return bindId;
    }

    /// <summary>
    /// Parses a comma-separated line of version, event, process, processId, threadId and time, plus
    /// a jobcount for bindjob and changejobcount. For example "1,bindjob,app.exe,1234,56,789,3"
    /// yields jobcount 3. Returns null when there are fewer than six fields, the version is
    /// anything other than "1", or the jobcount is missing, empty or not an integer. Fields are not
    /// trimmed or unquoted, so a comma inside a field shifts the fields after it.
    /// </summary>
    private static BindPrintInfo ConvertData(string request)
    {
      BindPrintInfo bindPrintInfo = new BindPrintInfo();

      var elements = request.Split(',');
      if (elements == null || elements.Count() < 6)
      {
          Logger.Debug("[BindJob]The request is invalied.");

          return null;
      }

      string version = elements[0];
      if (version == "1")
      {
          bindPrintInfo.@event = elements[1];
          bindPrintInfo.process = elements[2];
          bindPrintInfo.processId = elements[3];
          bindPrintInfo.threadId = elements[4];
          bindPrintInfo.time = elements[5];

          // For cancel and any other event, a seventh field is ignored and jobcount stays 0.
          if (bindPrintInfo.@event == "bindjob" || bindPrintInfo.@event == "changejobcount")
          {
              if (elements.Count() < 7)
              {
                  Logger.Debug("[BindJob]The request is invalied. \"jobcount\" parameter is nothing.");

                  return null;
              }

              string jobCountString = elements[6];
              if (!string.IsNullOrEmpty(jobCountString))
              {
                  try
                  {
                      bindPrintInfo.jobcount = int.Parse(jobCountString);
                  }
                  catch (ThreadAbortException) 
                  {
                  }
                  catch (OutOfMemoryException) 
                  {
                      throw;
                  }
                  catch (Exception ex)
                  {
                      Logger.Error("[BindJob]The request is invalied. Jobcount cannot change format." + ex.Message);

                      return null;
                  }
              }
              else
              {
                  Logger.Error("[BindJob]The request is invalied. Jobcount cannot change format.");

                  return null;
              }
          }
          return bindPrintInfo;
      }
      else
      {
          Logger.Debug("[BindJob]The request is invalied. The version is not supported.");
          return null;
      }
    }
  }


  /// <summary>
  /// Holds the fields of one parsed request; every value stays a string except jobcount.
  /// </summary>
  public class BindPrintInfo
  {
      public string @event { get; set; }

      public string process { get; set; }

      public string processId { get; set; }

      public string threadId { get; set; }

      public string time { get; set; }

      public int jobcount { get; set; }
  }
 
}

using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using Ralvirix.Pslib.Util;

namespace Ralvirix.ClientPortal.RuleBasedApp
{

    //--------------------------------
    // CloseRequestWatcher
    //--------------------------------
    static class CloseRequestWatcher
    {
        /// <summary>
        /// Filled with the ParentID setting, the product name and the user name, so each parent,
        /// product and user gets its own pipe.
        /// </summary>
        private static string pipeNameFormat = "{0}_{1}_{2}_Close";

        /// <summary>
        /// Start watching close request.
        /// </summary>
        /// <param name="processChecker">
        /// for process destruction
        /// </param>
        /// <param name="canceler">
        /// for process destruction
        /// </param>
        public static void Start(ProcessCheckHandle processChecker, CloseHandle canceler, Mutex mutex)
        {
            var user = System.Environment.UserName;
            // A missing ParentID setting gives null, which string.Format writes as an empty field.
            var parentID = System.Configuration.ConfigurationManager.AppSettings["ParentID"];
            var product = System.Windows.Forms.Application.ProductName;
            var pipeName = string.Format(pipeNameFormat, parentID, product, user);
            Logger.Debug("Pipe server pipe name[" + pipeName + "]");

            bool canceled = false;

            // Each pass serves one client. When that client disconnects, a new server stream waits
            // for the next one, until a close request is answered.
            do
            {
                using (var pipeServer = new NamedPipeServerStream(pipeName))
                {
                    Logger.Debug("Watching close request...");
                    // Blocks this thread until a client connects.
                    pipeServer.WaitForConnection();

                    using (var reader = new StreamReader(pipeServer, Encoding.UTF8))
                    {
                        string request;

                        while (true)
                        {
                            // Request from Client
                            request = reader.ReadLine();
                            // Null means the client closed its end, so the loop waits for a new
                            // connection.
                            if (request == null)
                            {
                                // We cannot specify end of connect when other thread calls Destroy.
                                // Finish when cancel or failure occurred.
                                break;
                            }

                            Logger.Debug("Request: " + request);
                            // Any request other than Close or ProcessCheck is answered with an
                            // empty line.
                            string response = "";
                            if (request.Equals("Close")) // Destroy process
                            {
                                Logger.Debug("Get the close request.");
                                // Close always returns true, so the first close request ends both
                                // loops after its reply.
                                canceled = CloseRequestWatcher.Close(canceler, mutex);
                                if (canceled)
                                {
                                    response = "1";
                                }
                                else
                                {
                                    response = "0";
                                }
                            }
                            else if (request.Equals("ProcessCheck"))  // Check whether the edit client is open or not.
                            {
                                Logger.Debug("Get the process check request.");
                                bool bIsClientOpen = CloseRequestWatcher.ProcessCheck(processChecker);
                                if (bIsClientOpen) // If the edit client is open, response 1.
                                {
                                    response = "1";
                                }
                                else
                                {
                                    response = "0";
                                }
                            }
                            try
                            {
                                // Responses are written as UTF-16 while requests are read as
                                // UTF-8. The writer is not disposed because disposing it would
                                // close the pipe the reader still uses.
                                var writer = new StreamWriter(pipeServer, Encoding.Unicode);
                                writer.WriteLine(response);
                                writer.Flush();
                            }
                            catch (IOException)
                            {
                                // Communication fails when the process terminates.
                                // In that case, we can use IOException.
                            }

                            // Breaking only after the reply is written lets the client receive "1"
                            // before the pipe is closed.
                            if (canceled)
                            {
                                break;
                            }
                        }
                    }
                }
            } while (!canceled);
            Logger.Debug("CloseRequestWatcher will end watching close request.");
            CloseRequestWatcher.Destroy();
        }

        /// <summary>
        /// End this process.
        /// </summary>
        public static void Destroy()
        {
            // Destroy this process.
            Logger.Debug("End the process.");
            Process ps = Process.GetCurrentProcess();
            ps.Close();
            ps.Dispose();
        }

        /// <summary>
        /// Close this process.
        /// </summary>
        /// <returns>
        /// Always true.
        /// </returns>
        public static bool Close(CloseHandle hClose, Mutex mutex)
        {

            // Close handlers run before the mutex is released, so the mutex stays held until they
            // return.
            if (hClose != null)
            {
                hClose.OnClose();
            }

            if (mutex != null)
            {
                // ReleaseMutex throws unless the calling thread owns the mutex, so this must run
                // on the thread that acquired it.
                mutex.ReleaseMutex();
            }

            return true;
        }

        /// <summary>
        /// Check that there is an edit client.
        /// </summary>
        /// <returns>
        /// If there is an edit client, return true.
        /// Else, return false.
        /// </returns>
        public static bool ProcessCheck(ProcessCheckHandle hProsessCheck)
        {
            bool result = false;

            // With no checker, no edit client is reported.
            if (hProsessCheck != null)
            {
                result = hProsessCheck.OnProcessCheck();
            }
            return result;
        }
    }
}

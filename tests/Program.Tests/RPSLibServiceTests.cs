/*
 * Checks the JSON the print service builds for itself by deserializing it with
 * DataContractJsonSerializer into JobData. StoppedSender reaches into DataManager's private
 * _sender and _sendertrd fields, stops the sender's thread and waits for it to end. This leaves
 * SendDataQueue with nothing draining it, so the tests can inspect it. The tests then either feed
 * job events to PrintDataMonitor or call PrintDataSender's private SetRestartJobInfo, and read
 * back what was queued.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Ralvirix.ClientPortal.DrvInputParts;
using Ralvirix.ClientPortal.RPSLibService;
using Ralvirix.Pslib.Util;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The messages RPSLibService makes up itself (restart notice, cancel after a timeout), read back into DrvInputParts' JobData as its MailslotReceiver reads them.
    /// </summary>
    public class RPSLibServiceTests
    {
        /// <summary>
        /// Decodes the text as UTF-8. Any JobData member whose key is absent from the JSON keeps
        /// its default value.
        /// </summary>
        private static JobData ReadAsDrvInputParts(string data)
        {
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(data)))
            {
                return (JobData)new DataContractJsonSerializer(typeof(JobData)).ReadObject(stream);
            }
        }

        // The user's sender stops at once: its mailslots are Windows only.
        private static PrintDataSender StoppedSender(DataManager datamanager)
        {
            // The field is private and read by reflection, so renaming it in DataManager breaks
            // this helper at run time, not at compile time.
            PrintDataSender sender = (PrintDataSender)typeof(DataManager).GetField("_sender", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(datamanager);
            sender.StopPluginThread();
            // Setting the event lets the sender thread finish; Join then waits up to 30 seconds
            // and the test fails if the thread is still running.
            datamanager._doneSenderWaitvents.Set();
            Assert.True(((Thread)typeof(DataManager).GetField("_sendertrd", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(datamanager)).Join(30000));
            return sender;
        }

        [Fact]
        public void RestartNoticeCarriesThePendingJobCountForTheUser()
        {
            PrintDataAnalyzer pd = new PrintDataAnalyzer("solution");
            // A restart notice for the given user with 3 pending jobs; the assertions show that
            // the count travels in TotalPages.
            pd.SetRestartJobInfoObject("alice", 3);

            JobData job = ReadAsDrvInputParts(pd.JOBDATA);
            Assert.Equal("restartjobinfo", job.@event);
            Assert.Equal(3u, job.jobinfo1.TotalPages);
            Assert.Equal("alice", job.jobinfo1.pUserName);
        }

        [Fact]
        public void JobWhoseEventsStopIsCancelledAfterTheTimeout()
        {
            // The timeout comes from RPSLibService.config in the DataPath the registry names.
            string dataPath = TestEnvironment.NewFolder();
            // A timeout value of 1, short enough for the cancel to be queued within the 10-second
            // polling window below.
            File.WriteAllText(Path.Combine(dataPath, "RPSLibService.config"), "<RPSLibService><timeout>1</timeout></RPSLibService>");
            // Points Mono's registry at an empty folder, so the key written below lands in a
            // per-test store.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", TestEnvironment.NewFolder());
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\Ralvirix\\Pslib\\RPSLibService"))
            {
                key.SetValue("DataPath", dataPath);
            }

            // The sender has ended before the monitor reads the registry, as Mono's registry can miss the key when two threads open and close it at once.
            DataManager datamanager = new DataManager("solution", "alice");
            PrintDataSender sender = StoppedSender(datamanager);

            // A fixed submission time; the cancel message must carry back every field set here.
            SYSTEMTIME submitted = new SYSTEMTIME { wYear = 2024, wMonth = 5, wDay = 6, wHour = 7, wMinute = 8, wSecond = 9, wMilliseconds = 10 };
            ManualResetEvent done = new ManualResetEvent(false);
            PrintDataMonitor monitor = new PrintDataMonitor(done, sender);
            // Job 7 only gets startpage, while job 8 gets startdocpost followed by enddocpost;
            // only job 7 is expected to be cancelled.
            monitor.AddJobEventWork(7, "startpage", submitted);
            monitor.AddJobEventWork(8, "startdocpost", submitted);
            monitor.AddJobEventWork(8, "enddocpost", submitted);
            // The monitor runs on its own thread, and the done event handed to its constructor is
            // what the test later waits on after StopMonitorThread.
            new Thread(monitor.PrintDataMonitorThread).Start();

            DateTime deadline = DateTime.Now.AddSeconds(10);
            // Polls every 100 ms until something is queued or 10 seconds pass; the single-entry
            // assertion then also rules out a cancel for job 8.
            while (datamanager.SendDataQueue.Count == 0 && DateTime.Now < deadline)
            {
                Thread.Sleep(100);
            }
            monitor.StopMonitorThread();
            Assert.True(done.WaitOne(5000));

            Assert.Single(datamanager.SendDataQueue);
            JobData job = ReadAsDrvInputParts(((PrintDataAnalyzer)datamanager.SendDataQueue.Peek()).JOBDATA);
            Assert.Equal("cancel", job.@event);
            Assert.Equal(7u, job.jobinfo1.JobId);
            Assert.Equal("alice", job.jobinfo1.pUserName);
            Assert.Equal(submitted, job.jobinfo1.Submitted);
        }

        [Fact]
        public void ARestartKeepsTheJobsThatArriveMeanwhile()
        {
            DataManager datamanager = new DataManager("solution", "alice");
            PrintDataSender sender = StoppedSender(datamanager);
            string document = Path.Combine(TestEnvironment.NewFolder(), "job.xps");
            File.WriteAllText(document, "");
            // Each call builds a startdocpost event for the given job id, pointing at the same
            // empty job.xps so that the document path exists.
            Func<int, PrintDataAnalyzer> startDocPost = jobId =>
            {
                PrintDataAnalyzer pd = new PrintDataAnalyzer("solution");
                pd.SetObject("{\"event\":\"startdocpost\",\"documentpath\":\"" + document + "\",\"jobinfo1\":{\"JobId\":" + jobId + ",\"pUserName\":\"alice\"}}");
                return pd;
            };

            // Job 1 was parked while the program was away; job 2 came in before the restart was sent.
            Queue parked = new Queue(new[] { startDocPost(1) });
            datamanager.SendDataQueue.Enqueue(startDocPost(2));
            // Invoked by reflection with an empty ArrayList before and after the parked queue and
            // the DataManager, matching the private method's four parameters in order.
            typeof(PrintDataSender).GetMethod("SetRestartJobInfo", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(sender, new object[] { new ArrayList(), parked, datamanager, new ArrayList() });

            // The parked job 1 must come first, and job 2, which was queued earlier, must not be
            // lost.
            Assert.Equal(new uint[] { 1, 2 }, datamanager.SendDataQueue.Cast<PrintDataAnalyzer>().Select(p => p.JOBSTATUS.jobinfo1.JobId));
        }
    }
}

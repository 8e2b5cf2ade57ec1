using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using Ralvirix.ClientPortal.DrvInputParts;
using Xunit;
using Settings = Ralvirix.ClientPortal.RuleBasedApp.Program;

namespace Program.Tests
{
    /// <summary>
    /// What the input plug-in rests on that runs without Windows: the driver's message shape and the bind-print option.
    /// </summary>
    public class DrvInputPartsTests
    {
        [Fact]
        public void ADriverMessageDeserializesIntoTheSharedJobInfo()
        {
            // Each C# "\\\\" is a JSON "\\", which decodes to one backslash. That is why the path
            // reads back as C:\spool\job.xps.
            string message = "{\"event\":\"startdocpost\",\"documentpath\":\"C:\\\\spool\\\\job.xps\",\"jobptpath\":\"C:\\\\spool\\\\job_pt.xml\","
                + "\"jobinfo1\":{\"JobId\":12,\"pPrinterName\":\"Printer\",\"pUserName\":\"user\",\"pDocument\":\"Document\",\"TotalPages\":3,"
                + "\"Submitted\":{\"wYear\":2026,\"wMonth\":12,\"wDay\":10,\"wHour\":9,\"wMinute\":8,\"wSecond\":7,\"wMilliseconds\":6}}}";

            // As MailslotReceiver.DeserializeJsonData reads it (MailslotReceiver itself needs WPF to load).
            JobData jobData;
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(message)))
            {
                jobData = (JobData)new DataContractJsonSerializer(typeof(JobData)).ReadObject(stream);
            }

            // The '@' is needed because event is a C# keyword.
            Assert.Equal("startdocpost", jobData.@event);
            Assert.Equal("C:\\spool\\job.xps", jobData.documentpath);
            Ralvirix.Pslib.Util.JOB_INFO_1 jobInfo = jobData.jobinfo1;
            Assert.Equal(12u, jobInfo.JobId);
            Assert.Equal("Document", jobInfo.pDocument);
            Assert.Equal(3u, jobInfo.TotalPages);
            Assert.Equal(2026, jobInfo.Submitted.wYear);
            Assert.Equal(6, jobInfo.Submitted.wMilliseconds);
        }

        /// <summary>
        /// Out-of-range values fall back to 60000 rather than being clamped. Both 9999 and 600001
        /// give 60000, while 20000 is kept as given.
        /// </summary>
        [Theory]
        [InlineData(null, 60000.0)]
        [InlineData("20000", 20000.0)]
        [InlineData("9999", 60000.0)]
        [InlineData("600001", 60000.0)]
        public void TheBindPrintOptionSetsTheJobEventIntervalWithinItsLimits(string interval, double expected)
        {
            // Both data paths are fresh folders, so each case sees only the file it writes, or
            // none at all.
            string userFolder = TestEnvironment.NewFolder();
            Settings.SetAppSetting("UserDataPath", userFolder);
            Settings.SetAppSetting("DefaultDataPath", TestEnvironment.NewFolder());
            if (interval != null)
            {
                File.WriteAllText(Path.Combine(userFolder, "BindPrintOption.xml"),
                    "<BindPrintOption><Interval>" + interval + "</Interval></BindPrintOption>");
            }

            var timer = new JobEventIntervalTimer();

            // _interval is private and read by reflection, so renaming that field breaks this
            // test.
            Assert.Equal(expected, (double)typeof(JobEventIntervalTimer).GetField("_interval", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(timer));
            timer.Dispose();
        }
    }
}

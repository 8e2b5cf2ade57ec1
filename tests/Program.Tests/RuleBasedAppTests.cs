/*
 * Starts RuleBasedApp.exe under mono with a plugin id unique to each test instance. It talks to
 * the process over named pipes whose names combine that id, the user name and a pipe kind. Each
 * request is one UTF-8 line, and each reply is one line read back as UTF-16. Dispose kills the
 * process if a test left it running.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// RuleBasedApp.exe started under Mono as its parent product starts it, driven through its pipes.
    /// </summary>
    public class RuleBasedAppTests : IDisposable
    {
        /// <summary>
        /// The GUID suffix keeps the pipe names of successive tests, and of any other running
        /// instance, apart.
        /// </summary>
        private readonly string _pluginId = "com.ralvirix.gamelan.test" + Guid.NewGuid().ToString("N");
        private readonly Process _process;

        public RuleBasedAppTests()
        {
            string dataFolder = TestEnvironment.NewFolder();
            // The same fresh data folder is passed to /S, /U and /L, and the rule file is the
            // example one.
            var info = new ProcessStartInfo("mono", string.Format(
                "RuleBasedApp.exe /I {0} /R {1} /S {2} /U {2} /L {2} /N DEBUG /X FATAL",
                _pluginId, Path.Combine(TestEnvironment.ExampleFolder, "RuleFile.xml"), dataFolder));
            info.WorkingDirectory = TestEnvironment.BinFolder;
            info.UseShellExecute = false;
            // MONO_IOMAP=all has Mono map Windows-style path separators and letter case when the
            // program opens files.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            _process = Process.Start(info);
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.Kill();
            }
        }

        private NamedPipeClientStream Connect(string kind)
        {
            string pipeName = string.Format("{0}_RuleBasedApp_{1}_{2}", _pluginId, Environment.UserName, kind);
            var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
            // Waits up to 20 seconds for the server end, which covers the process starting up.
            pipe.Connect(20000);
            return pipe;
        }

        private static string Request(NamedPipeClientStream pipe, string request)
        {
            // The writer and reader are not disposed, so the pipe stays open for further requests
            // on the same connection.
            var writer = new StreamWriter(pipe, new UTF8Encoding(false));
            writer.WriteLine(request);
            writer.Flush();
            return new StreamReader(pipe, Encoding.Unicode).ReadLine();
        }

        [Fact]
        public void CloseRequestEndsTheProcess()
        {
            using (var pipe = Connect("Close"))
            {
                // The reply 1 acknowledges the close, after which the process must exit within 20
                // seconds.
                Assert.Equal("1", Request(pipe, "Close"));
            }
            Assert.True(_process.WaitForExit(20000));
        }

        [Fact]
        public void ProcessCheckAnswersZeroWithoutJob()
        {
            using (var pipe = Connect("Close"))
            {
                Assert.Equal("0", Request(pipe, "ProcessCheck"));
            }
        }

        [Fact]
        public void MessagePipeSetsTheRuleFileAndRefusesUnknownFunctions()
        {
            string ruleFile = Path.Combine(TestEnvironment.NewFolder(), "Other.xml");
            using (var pipe = Connect("Message"))
            {
                string response = Request(pipe, "<Request><Function>SetRuleFilePath</Function><RuleFilePath>" + ruleFile + "</RuleFilePath></Request>");
                Assert.Contains("<StatusCode>1</StatusCode>", response);
                // A second request on the same connection; an unknown function gets status -1.
                Assert.Contains("<StatusCode>-1</StatusCode>", Request(pipe, "<Request><Function>Unknown</Function></Request>"));
            }

            // What the rule check of the program reads: AppSettings from its exe's configuration.
            Configuration config = ConfigurationManager.OpenExeConfiguration(Path.Combine(TestEnvironment.BinFolder, "RuleBasedApp.exe"));
            // The setting is written to the exe's configuration file, so it is read back from disk
            // here. ParentID holds the id passed with /I.
            Assert.Equal(ruleFile, config.AppSettings.Settings["RuleFileName"].Value);
            Assert.Equal(_pluginId, config.AppSettings.Settings["ParentID"].Value);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Ralvirix.Pslib.Util.WebClient;
using Xunit;
using Settings = Ralvirix.ClientPortal.RuleBasedApp.Program;

namespace Program.Tests
{
    /// <summary>
    /// The HTTP call every report to the ClientPortal goes through (balloons, usage log, print log, restart).
    /// </summary>
    public class ClientPortalConnectorTests
    {
        /// <summary>
        /// Exposes Connect so the test can call it with its own URI and form values.
        /// </summary>
        private class Connector : ClientPortalConnector
        {
            internal Dictionary<string, string> Post(Uri uri, NameValueCollection values)
            {
                return Connect(uri, values);
            }
        }

        [Fact]
        public void AReportIsPostedOnlyForTheClientPortalAndItsAnswerIsRead()
        {
            // Port 0 makes the OS pick a free port; the socket is stopped again so HttpListener
            // can bind that port.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
            listener.Start();
            Task<string> request = Task.Run(() =>
            {
                // Only one request is ever accepted, so only one post may reach the listener.
                HttpListenerContext context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                using (var writer = new StreamWriter(context.Response.OutputStream))
                {
                    writer.Write("status=000&id=7");
                }
                return context.Request.Url.AbsolutePath + "?" + body;
            });
            var uri = new Uri(string.Format("http://localhost:{0}/core/ui/TrayIcon/showBalloon", port));
            var values = new NameValueCollection { { "title", "Title" }, { "body", "Body" } };

            try
            {
                // Points the app setting at the port the listener holds.
                Settings.SetAppSetting("HttpPortNumber", port.ToString());
                Settings.SetAppSetting("ParentID", "com.ralvirix.othervendor");
                // With a foreign ParentID nothing must be sent. Otherwise this post would use up
                // the single accepted request, and the one below would never be answered.
                Assert.Null(new Connector().Post(uri, values));

                Settings.SetAppSetting("ParentID", "com.ralvirix.gamelan.plugin.print.rulebasedprint");
                Dictionary<string, string> answer = new Connector().Post(uri, values);

                // The body is form-encoded in the order the values were added.
                Assert.Equal("/core/ui/TrayIcon/showBalloon?title=Title&body=Body", request.Result);
                Assert.Equal("000", answer["status"]);
                Assert.Equal("7", answer["id"]);
            }
            finally
            {
                // Cleared so later tests do not run under this plug-in's ParentID.
                Settings.SetAppSetting("ParentID", "");
                listener.Close();
            }
        }
    }
}

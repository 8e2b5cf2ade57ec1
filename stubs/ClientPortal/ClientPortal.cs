// Stand-in for the ClientPortal, the tray application that is RuleBasedApp's parent product.
// It is not the product: it listens on localhost at the port given on its command line,
// answers the HTTP paths that Ralvirix.Pslib.Util.WebClient calls, in the form each caller parses,
// and writes one line per request (path and form fields) to standard output.
// Usage: mono ClientPortal.exe <port>
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace Ralvirix.Stubs.ClientPortal
{
    static class Program
    {
        static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", args[0]));
            listener.Start();
            Console.WriteLine("ClientPortal stand-in listening on port " + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                NameValueCollection form = HttpUtility.ParseQueryString(body);
                string path = context.Request.Url.AbsolutePath;

                var line = new StringBuilder(path);
                foreach (string key in form.AllKeys)
                {
                    line.AppendFormat(" {0}={1}", key, form[key]);
                }
                Console.WriteLine(line);

                byte[] reply = Encoding.UTF8.GetBytes(Answer(path, form));
                context.Response.ContentLength64 = reply.Length;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// The AAM connector paths are answered as key=value lines (ClientPortalAamConnector),
        /// every other path as key=value&amp;key=value (ClientPortalConnector.GetResult).
        /// </summary>
        private static string Answer(string path, NameValueCollection form)
        {
            if (path == "/slnx/connector/aam/getCurrentUserInfo")
            {
                // The signed-in user is the user running this stand-in.
                return string.Format("connection.status=200\nstatus=000\nname={0}\nuser={0}\n", Environment.UserName);
            }
            if (path == "/slnx/print/accounting/account")
            {
                // Accounting is not rebuilt: a named file is taken, a missing name is a bad parameter.
                return string.IsNullOrEmpty(form["file"]) ? "connection.status=400\n" : "connection.status=200\nstatus=000\n";
            }
            return "status=000";
        }
    }
}

using System;
using System.Configuration;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Ralvirix.Pslib.Util;

namespace Ralvirix.ClientPortal.RuleBasedApp
{
    public class MessageReceiver
    {
        private static string PIPE_NAME_FORMAT = "{0}_{1}_{2}_Message";
        private string pipeName;

        private static object _canceledSync = new object();
        private bool _canceled;
        public bool Canceled
        {
            get
            {
                bool value;

                lock (_canceledSync)
                {
                    value = _canceled;
                }

                return value;
            }
            set
            {
                lock (_canceledSync)
                {
                    _canceled = value;
                }
            }
        }

        /// <summary>
        /// Thread for accepting a message
        /// </summary>
        public void MessageReceiverThread()
        {
            var user = System.Environment.UserName;
            var parentID = System.Configuration.ConfigurationManager.AppSettings["ParentID"];
            var product = System.Windows.Forms.Application.ProductName;
            pipeName = string.Format(PIPE_NAME_FORMAT, parentID, product, user);
            bool closeReceived = false;

            while (!Canceled || !closeReceived)
            {
                closeReceived = false;

                using (var pipeServer = new NamedPipeServerStream(pipeName))
                {
                    Logger.Debug("Watching message request...");
                    pipeServer.WaitForConnection();

                    using (var reader = new StreamReader(pipeServer, Encoding.UTF8))
                    {
                        string request;

                        while (true)
                        {
                            // Request from Client
                            request = reader.ReadLine();
                            if (request == null)
                            {
                                // We cannot specify end of connect when other thread calls Destroy.
                                // Finish when cancel or failure occurred.
                                break;
                            }
                            string response = "";
                            XElement root = XElement.Parse(request);
                            string functionName = null;

                            if (root == null)
                            {
                                response = CreateResponseMessage("-1");
                            }
                            else
                            {

                                // Get function name
                                functionName = GetFunctionName(root);
                                if (functionName == null)
                                {
                                    Logger.Error("Failed to get the function name.");
                                    response = CreateResponseMessage("-1");
                                }
                                else
                                {
                                    // Dispatch process
                                    response = Dispatch(root, functionName);
                                }
                            }
                            // Send response
                            try
                            {
                                var writer = new StreamWriter(pipeServer, Encoding.Unicode);
                                writer.WriteLine(response);
                                writer.Flush();
                            }
                            catch
                            {
                            }
                            // Exit from loop when function name is "Close".
                            // Because this close message is sent 
                            // only when destroying the process.
                            if (!string.IsNullOrEmpty(functionName) &&
                                functionName.Equals("Close"))
                            {
                                closeReceived = true;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get function name
        /// </summary>
        /// <param name="root">
        /// Root element of message
        /// </param>
        /// <returns>
        /// Function name
        /// </returns>
        private string GetFunctionName(XElement root)
        {
            XElement functionElement = root.Element("Function");
            if (functionElement == null)
            {
                return null;
            }
            else
            {
                return functionElement.Value;
            }
        }

        /// <summary>
        /// Dispatch function according to function name
        /// </summary>
        /// <param name="root">
        /// Root element of message
        /// </param>
        /// <param name="functionName">
        /// Function name
        /// </param>
        /// <returns>
        /// A return value from each function.
        /// This return value is sent to the product as a response message.
        /// </returns>
        private string Dispatch(XElement root, string functionName)
        {
            if (functionName.Equals("SetRuleFilePath")) // Set the rule file path.
            {
                XElement ruleFilePathElement = root.Element("RuleFilePath");
                string ruleFilePath = ruleFilePathElement.Value;
                // Write rule file path to System.Configuration.ConfigurationManager.AppSettings.
                Program.SetAppSetting("RuleFileName", ruleFilePath);
                Logger.Debug("Rule File Path: " + ruleFilePath);
                return CreateResponseMessage("1");
            }
            else if (functionName.Equals("SetRuleCustomized")) // Set the rule customized.
            {
                XElement ruleCustomizedElement = root.Element("RuleCustomized");
                string ruleCustomized = ruleCustomizedElement.Value;
                // Write rule customized information to System.Configuration.ConfigurationManager.AppSettings.
                Program.SetAppSetting("RuleCustomized", ruleCustomized);
                Logger.Debug("Rule Customized: " + ruleCustomized);
                return CreateResponseMessage("1");
            }
            else if (functionName.Equals("Close")) // Destroy the process.
            {
                return "";
            }
            else // Command not supported.
            {
                return CreateResponseMessage("-1");
            }
        }


        /// <summary>
        /// Create a response message
        /// </summary>
        /// <param name="statusCode">
        /// Status code
        /// </param>
        /// <returns>
        /// response message
        /// </returns>
        private string CreateResponseMessage(string statusCode)
        {
            var document = new XDocument(new XDeclaration("1.0", "utf-8", null), new XElement("Response",
                    new XElement("StatusCode", statusCode)));

            return XDocumentToString(document);
        }

        /// <summary>
        /// Convert the XDocument class to String.
        /// </summary>
        /// <param name="document">
        /// XDocument class
        /// </param>
        /// <returns>
        /// converted message from XDocument
        /// </returns>
        private string XDocumentToString(XDocument document)
        {
            UTF8Encoding utf8 = new UTF8Encoding(false);
            using (MemoryStream mStream = new MemoryStream())
            {
                using (var xmlTextWriter = new XmlTextWriter(mStream, utf8))
                {
                    document.Save(xmlTextWriter);
                }

                return utf8.GetString(mStream.ToArray());
            }
        }


        //==============================================
        // Asynchronous destruction
        //==============================================

        /// <summary>
        /// Destroy the process.
        /// </summary>
        public void OnClose()
        {
            Canceled = true;

            // Send closing message for canceling WaitForConnection and reader.ReadLine.
            SendMessage(CreateCloseMessage());
        }

        /// <summary>
        /// Create a closing message.
        /// </summary>
        /// <returns>
        /// Closing message
        /// </returns>
        private string CreateCloseMessage()
        {
            var document = new XDocument(new XDeclaration("1.0", "utf-8", null), new XElement("Request",
                    new XElement("Function", "Close")));

            return XDocumentToString(document);
        }

        /// <summary>
        /// Send a message
        /// </summary>
        /// <param name="request">
        /// Message
        /// </param>
        /// <returns>
        /// Response message
        /// </returns>
        private string SendMessage(string request)
        {
            NamedPipeClientStream pipeClient = new NamedPipeClientStream(pipeName);

            pipeClient.Connect();

            var writer = new StreamWriter(pipeClient, Encoding.UTF8);
            writer.WriteLine(request);
            writer.Flush();

            using (var reader = new StreamReader(pipeClient, Encoding.UTF8))
            {
                string line;

                while ((line = reader.ReadLine()) != null)
                {
                    return line;
                }

                // Just for closing, an empty response returns.
                return "";
            }
        }
    }
}

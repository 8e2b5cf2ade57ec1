using System;
using System.Configuration;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using Ralvirix.Pslib.Util;
using System.Threading;

namespace Ralvirix.ClientPortal.RuleBasedApp
{
    static class Program
    {
        /// <summary>
        /// Main thread of this process
        /// </summary>
        /// <param name="args">
        /// [/I<plug-inID> /R<ruleDefinitionFile> /S<systemDataPath> /U<userDataPath> 
        ///  /L<outputLogPath> /N<logMinLevel> /X<logMaxLevel> /P<httpPortNumber>]
        /// </param>
        [STAThread]
        static void Main(string[] args)
        {

            bool bIsLogMode = false;

            try
            {
                // In order of getting parameters.
                string pluginId = "";
                string ruleDefinitionFile = "";
                string systemDataPath = "";
                string userDataPath = "";
                string outputLogPath = "";
                string logMinLevel = "";
                string logMaxLevel = "";
                string httpPortNumber = "";
                string parentProductId = "";
                string restartMode = "";

                if (args == null)
                {
                    return;
                }

                // Get startup arguments.
                GetParams(args, ref pluginId, ref ruleDefinitionFile, ref systemDataPath,
                    ref userDataPath, ref outputLogPath, ref logMinLevel, ref logMaxLevel, ref httpPortNumber, ref parentProductId, ref restartMode);

                // Check whether required parameters are valid or not.
                if (!CheckParams(pluginId, ruleDefinitionFile))
                {
                    return;
                }

                // Set the resource culture.
                Properties.Resources.Culture = CultureInfo.CurrentCulture;

                // Set and get log file path.
                if (string.IsNullOrEmpty(outputLogPath))
                {
                    outputLogPath = string.IsNullOrEmpty(systemDataPath) ? Application.CommonAppDataPath : systemDataPath;
                }

                Logger.SetLogfileName(outputLogPath);
                // Set log level
                SetLogLevel(logMinLevel, logMaxLevel);

                // Logging mode.
                bIsLogMode = true;
                string productName = System.Windows.Forms.Application.ProductName;
                string mutexName = string.Format("{0}_{1}", pluginId, productName);
                bool boolMutexCreated;
                System.Threading.Mutex Mutex = new System.Threading.Mutex(true, mutexName, out boolMutexCreated);
                if (!boolMutexCreated)
                {
                    Logger.Info("RuleBasedApp was already started");
                    return;
                }
                Logger.Info("RuleBasedApp is started.");

                // Set the parameter to AppSettings.
                SetParamsToAppSettings(pluginId, ruleDefinitionFile, systemDataPath, userDataPath, httpPortNumber, parentProductId, restartMode);

                // Set each handler for closing process.
                // Prepare a handler for checking that there is an editing client.
                ProcessCheckHandle hProcessCheck = new ProcessCheckHandle();
                // Prepare a handler for closing process.
                CloseHandle hClose = new CloseHandle();

                RuleBased ruleBasedClass = new RuleBased();
                // Set the closing method like a "destructor".
                hClose.close += ruleBasedClass.OnClose;
                // Set a callback method.
                hProcessCheck.processCheck += ruleBasedClass.OnProcessCheck;
                

                // Prepare a thread of Rule-based Service.
                Thread ruleBasedThread = new Thread(ruleBasedClass.RuleBasedThread);
                ruleBasedThread.SetApartmentState(ApartmentState.STA);
                ruleBasedThread.Name = "RuleBasedThread";

                // Start the thread of Rule-based Service.
                ruleBasedThread.Start();

                // Receive messages
                MessageReceiver messageReceiver = new MessageReceiver();
                // Set the closing method like a "destructor".
                hClose.close += messageReceiver.OnClose;
                Thread messageReceiverThread = new Thread(messageReceiver.MessageReceiverThread);
                messageReceiverThread.Name = "MessageReceiverThread";
                messageReceiverThread.Start();

                // Start watching the close request.
                CloseRequestWatcher.Start(hProcessCheck, hClose, Mutex);

            }
            catch (Exception ex)
            {
                if (bIsLogMode)
                {
                    Logger.Debug("Exception occurred. " + ex.Message + "\r\n" + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Check whether required parameters are vaild or not.
        /// </summary>
        /// <param name="pluginId">
        /// plugin id
        /// </param>
        /// <param name="ruleDefinitionFile">
        /// rule definition file
        /// </param>
        /// <returns>
        /// True: All parameters are vaild.
        /// False: At least one parameter is invaild.
        /// </returns>
        private static bool CheckParams(string pluginId, string ruleDefinitionFile)
        {
            if (string.IsNullOrEmpty(pluginId) || string.IsNullOrEmpty(ruleDefinitionFile))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get startup parameters.
        /// </summary>
        /// <param name="args">
        /// Startup parameters passed to this process
        /// </param>
        /// <param name="pluginId">
        /// Plugin ID, that is the key for getting rule.
        /// </param>
        /// <param name="ruleDefinitionFile">
        /// Full path of rule definition file
        /// </param>
        /// <param name="systemDataPath">
        /// Folder path of Widnows Client Product information
        /// </param>
        /// <param name="userDataPath">
        /// Folder path of Widnows Client Product information
        /// </param>
        /// <param name="outputLogPath">
        /// Output folder path for the log file
        /// </param>
        /// <param name="logMinLevel">
        /// Log Output Level: Min Level
        /// </param>
        /// <param name="logMaxLevel">
        /// Log Output Level: Max Level
        /// </param>
        /// <param name="httpPortNumber">
        /// The port number for HTTP notification
        /// </param>
        /// <param name="parentProductId">
        /// Parent Product ID, that is the product id set by vendor,
        /// which is mapped to the value that is specified by the parameter at the time of install.
        /// </param>
        /// <param name="restartMode">
        /// Specify whether automatically restart service,
        /// e.g: ServiceSupervisor, Onetime(Not restart service)
        /// </param>
        private static void GetParams(
            string[] args, ref string pluginId, ref string ruleDefinitionFile,
            ref string systemDataPath, ref string userDataPath, ref string outputLogPath,
            ref string logMinLevel, ref string logMaxLevel, ref string httpPortNumber,
            ref string parentProductId, ref string restartMode)
        {
            for (int i = 0; i < args.Length; i = i + 2)
            {
                switch (args[i])
                {
                    case "/I":
                        pluginId = args[i + 1];
                        break;
                    case "/R":
                        ruleDefinitionFile = args[i + 1];
                        break;
                    case "/S":
                        systemDataPath = args[i + 1];
                        break;
                    case "/U":
                        userDataPath = args[i + 1];
                        break;
                    case "/L":
                        outputLogPath = args[i + 1];
                        break;
                    case "/N":
                        logMinLevel = args[i + 1];
                        break;
                    case "/X":
                        logMaxLevel = args[i + 1];
                        break;
                    case "/P":
                        httpPortNumber = args[i + 1];
                        break;
                    case "/D":
                        parentProductId = args[i + 1];
                        break;
                    case "/A":
                        restartMode = args[i + 1];
                        break;
                }
            }
        }

        /// <summary>
        /// Set parameters to System.Configuration.ConfigurationManager.AppSettings.
        /// </summary>
        private static void SetParamsToAppSettings(
            string pluginId, string ruleDefinitionFile,
            string systemDataPath, string userDataPath,
            string httpPortNumber, string parentProductId, string restartMode
            )
        {
            SetAppSetting("ParentID", pluginId);
            SetAppSetting("RuleFileName", ruleDefinitionFile);

            SetAppSetting("DefaultDataPath", !string.IsNullOrEmpty(systemDataPath) ?
                systemDataPath : System.Windows.Forms.Application.CommonAppDataPath);
            SetAppSetting("UserDataPath", !string.IsNullOrEmpty(userDataPath) ?
                userDataPath : System.Windows.Forms.Application.LocalUserAppDataPath);

            SetAppSetting("HttpPortNumber", httpPortNumber);
            SetAppSetting("ParentProductName", parentProductId);
            SetAppSetting("RestartMode", restartMode);
        }

        /// <summary>
        /// Set a value to AppSettings: it is saved to the configuration file of this exe
        /// and the section is reloaded, so that every assembly of this process reads it.
        /// </summary>
        internal static void SetAppSetting(string key, string value)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove(key);
            config.AppSettings.Settings.Add(key, value);
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
            // Mono keeps the configuration it read first and its RefreshSection does nothing: drop that copy too.
            object monoConfigSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null);
            monoConfigSystem?.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(monoConfigSystem, null);
        }

        /// <summary>
        /// Set log output level
        /// </summary>
        /// <param name="min">
        /// Log output level: Min level
        /// </param>
        /// <param name="max">
        /// Log output level: Max level
        /// </param>
        private static void SetLogLevel(string min, string max)
        {
            Logger.LogLevel minLevel = Logger.LogLevel.INFORMATION;
            Logger.LogLevel maxLevel = Logger.LogLevel.FATAL;

            if ((!string.IsNullOrEmpty(min)) && (Enum.IsDefined(typeof(Logger.LogLevel), min)) &&
                (!string.IsNullOrEmpty(max)) && (Enum.IsDefined(typeof(Logger.LogLevel), max)))
            {
                minLevel = (Logger.LogLevel)Enum.Parse(typeof(Logger.LogLevel), min);
                maxLevel = (Logger.LogLevel)Enum.Parse(typeof(Logger.LogLevel), max);
            }

            // Set log output level.
            Logger.SetLogLevel(minLevel, maxLevel);
        }
    }
}

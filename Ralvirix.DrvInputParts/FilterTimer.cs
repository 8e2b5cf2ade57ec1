/*
 * Provides the inactivity timer for BindPrintFilter by wrapping System.Timers.Timer with an
 * interval read from BindPrintOption.xml. The file is looked up first under the UserDataPath app
 * setting and then under DefaultDataPath. A missing file, an unreadable file or an out-of-range
 * value leaves the 60000 ms default. Because InitTimer sets Enabled, the timer runs from
 * construction. StartTimer reapplies the settings before starting.
 */
using System.IO;
using System.Xml.Serialization;
using System.Configuration;

namespace Ralvirix.ClientPortal.DrvInputParts
{
    internal class JobEventIntervalTimer
    {
        private static readonly string OPTION_FILENAME = "BindPrintOption.xml";
        /// <summary>
        /// Intervals are in milliseconds. Accepted values span 10000 to 600000 inclusive.
        /// </summary>
        private static readonly double DEFAULT_INTERVAL = 60000.0;
        private static readonly double MINIMUM_INTERVAL = 10000.0;
        private static readonly double MAXIMUM_INTERVAL = 600000.0;
        private System.Timers.Timer _timer = new System.Timers.Timer();
        private double _interval = DEFAULT_INTERVAL;

        internal JobEventIntervalTimer()
        {
            SetInterval();
            InitTimer();
        }

        internal void AddElapsedEventHandler(System.Timers.ElapsedEventHandler handler)
        {
            if (_timer != null)
            {
                _timer.Elapsed += handler;
            }
        }

        internal void InitTimer()
        {
            if (_timer != null)
            {
                // Setting Enabled starts the timer. AutoReset makes it fire again every interval
                // until it is stopped.
                _timer.Enabled = true;
                _timer.AutoReset = true;
                _timer.Interval = _interval;
            }
        }

        internal void StartTimer()
        {
            // After a StopTimer, this begins a fresh full interval.
            InitTimer();
            if (_timer != null)
            {
                _timer.Start();
            }
        }

        internal void StopTimer()
        {
            if (_timer != null)
            {
                _timer.Stop();
            }
        }

        internal void Dispose()
        {
            _timer.Dispose();
        }

        private void SetInterval()
        {
            // すべての設定値を取得
            string optionFilePath = GetOptionFilePath();
            if (optionFilePath != null)
            {
                BindPrintOption bindPrintOption = DeselializeOption(optionFilePath);
                if (bindPrintOption != null)
                {
                    double interval = bindPrintOption.Interval;

                    // 最大・最小に制限
                    if (interval >= MINIMUM_INTERVAL && interval <= MAXIMUM_INTERVAL)
                    {
                        _interval = interval;
                    }
                }
            }
        }

        private BindPrintOption DeselializeOption(string optionFilePath)
        {
            // Any error while opening or parsing the file yields null, which keeps the default
            // interval.
            BindPrintOption result = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(BindPrintOption));
                using (FileStream fs = new FileStream(optionFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    result = (BindPrintOption)serializer.Deserialize(fs);
                }
            }
            catch
            {
                // 何もしない
            }
            return result;
        }

        private string GetOptionFilePath()
        {
            string result = null;
            try
            {
                // The file found under UserDataPath takes precedence over the one under
                // DefaultDataPath. The result is null when neither exists or an exception occurs.
                result = ConfigurationManager.AppSettings["UserDataPath"] + "\\" + OPTION_FILENAME;
                if (!File.Exists(result))
                {
                    result = ConfigurationManager.AppSettings["DefaultDataPath"] + "\\" + OPTION_FILENAME;
                    if (!File.Exists(result))
                    {
                        result = null;
                    }
                }
            }
            catch
            {
                // 何もしない
            }
            return result;
        }
    }
}

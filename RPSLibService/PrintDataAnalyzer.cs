/*
 * Holds one JobStatus at a time and moves it between JSON text, the in-memory object and .Dat
 * files. SetObject parses supplied text, and SetRestartJobInfoObject and SetCancelJobInfoObject
 * build JSON for a restart or cancel event and parse it. ReadObject loads a saved file, and
 * WriteObject serialises the current object to a file named from the job's fields. Each setter
 * replaces both _js and _basedata, so JOBSTATUS and JOBDATA describe the same message. FileName is
 * refreshed only by SetObject and WriteObject.
 */
using System;
using System.Text;
using System.Runtime.Serialization.Json;
using System.IO;
using System.ServiceModel;
using Ralvirix.Pslib.Util;

namespace Ralvirix.ClientPortal.RPSLibService
{
    class PrintDataAnalyzer
    {
        /// <summary>
        /// One serializer built for the JobStatus type is reused for every parse and write.
        /// </summary>
        private DataContractJsonSerializer _ser;    //DataContractJsonSerializerシリアライザクラス
        private JobStatus _js;                      //ジョブステータスデータ
        private String _filename;                  //データファイル名
        private String _pluginname;                //プラグイン名
        private String _basedata;                  //データ文字列

        public PrintDataAnalyzer(String pluginname)
        {
            _js = new JobStatus();
            _ser = new DataContractJsonSerializer(_js.GetType());
            _pluginname = pluginname;
        }

        public JobStatus JOBSTATUS
        {
            get
            {
                return _js;
            }
        }

        public String FileName
        {
            get
            {
                return _filename;
            }
        }

        public String JOBDATA
        {
            get
            {
                return _basedata;
            }
        }

        /// <summary>
        /// The name joins data folder, plugin name, submit time, job id, page index and event.
        /// Year, month and milliseconds are zero-padded: a year of 5 becomes 0005, a month of 3
        /// becomes 03 and 7 ms becomes 007. Job id 12, page 0 and event "start" end the name with
        /// _12_0_start.Dat.
        /// </summary>
        private bool CreateFileName()
        {
            String datapath = CommonPath.DataPath();
            // With no data folder, false is returned and _filename keeps its previous value.
            if (String.IsNullOrEmpty(datapath)) return false;

            _filename =
                String.Format(
                "{0}\\{1}{2:0000}{3:00}{4:00}{5:00}{6:00}{7:00}{8:000}_{9}_{10}_{11}.Dat",
                datapath,
                _pluginname,
                _js.jobinfo1.Submitted.wYear,
                _js.jobinfo1.Submitted.wMonth,
                _js.jobinfo1.Submitted.wDay,
                _js.jobinfo1.Submitted.wHour,
                _js.jobinfo1.Submitted.wMinute,
                _js.jobinfo1.Submitted.wSecond,
                _js.jobinfo1.Submitted.wMilliseconds,
                _js.jobinfo1.JobId,
                _js.pageindex,
                _js.@event);
            return true;
        }

        public bool SetObject(String data)
        {
            // The serializer reads JSON from a byte stream, so the text is first encoded as UTF-8.
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(data));
            // Parse errors aren't caught here and propagate to the caller. The result of
            // CreateFileName is ignored, so a missing data folder still returns true.
            _js = _ser.ReadObject(ms) as JobStatus;
            _basedata = data;
            CreateFileName();
            ms.Close();
            return true;
        }

        public bool SetRestartJobInfoObject(String username, UInt32 totaljobcount)
        {
            // The literal mirrors the JobStatus contract, and doubled braces are String.Format
            // escapes. {0} puts the total job count into TotalPages and {1} puts the user name
            // into pUserName; every other field is zero or null.
            String test = String.Format(
            "{{" +
            "\"documentpath\":null," +
            "\"event\":\"restartjobinfo\"," +
            "\"jobinfo1\":" +
            "{{\"JobId\":0,\"PagesPrinted\":0,\"Position\":0,\"Priority\":0,\"Status\":0," +
            "\"Submitted\":{{\"wDay\":0,\"wDayOfWeek\":0,\"wHour\":0,\"wMilliseconds\":0,\"wMinute\":0,\"wMonth\":0,\"wSecond\":0,\"wYear\":0}}," +
            "\"TotalPages\":{0},\"pDatatype\":null,\"pDocument\":null,\"pMachineName\":null,\"pPrinterName\":null,\"pStatus\":null,\"pUserName\":\"{1}\"}}," +
            "\"pageindex\":0," +
            "\"pagepath\":null," +
            "\"process\":null," +
            "\"processid\":0," +
            "\"threadid\":0," +
            "\"version\":1" +
            "}}",
            totaljobcount, username);

            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(test));
            // No file name is derived here, so FileName keeps referring to the previous message
            // until WriteObject runs.
            _js = _ser.ReadObject(ms) as JobStatus;
            _basedata = test;
            ms.Close();
            return true;

        }

        public bool SetCancelJobInfoObject(String username, UInt32 jobid, SYSTEMTIME Submitted)
        {
            // {0} is the job id, {1} to {8} are the SYSTEMTIME fields in the JSON key order, and
            // {9} is the user name.
            String test = String.Format(
            "{{" +
            "\"documentpath\":null," +
            "\"event\":\"cancel\"," +
            "\"jobinfo1\":" +
            "{{\"JobId\":{0},\"PagesPrinted\":0,\"Position\":0,\"Priority\":0,\"Status\":0," +
            "\"Submitted\":{{\"wDay\":{1},\"wDayOfWeek\":{2},\"wHour\":{3},\"wMilliseconds\":{4},\"wMinute\":{5},\"wMonth\":{6},\"wSecond\":{7},\"wYear\":{8}}}," +
            "\"TotalPages\":0,\"pDatatype\":null,\"pDocument\":null,\"pMachineName\":null,\"pPrinterName\":null,\"pStatus\":null,\"pUserName\":\"{9}\"}}," +
            "\"pageindex\":0," +
            "\"pagepath\":null," +
            "\"process\":null," +
            "\"processid\":0," +
            "\"threadid\":0," +
            "\"version\":1" +
            "}}",
            jobid,
            Submitted.wDay,Submitted.wDayOfWeek,Submitted.wHour,Submitted.wMilliseconds,Submitted.wMinute,Submitted.wMonth,Submitted.wSecond,Submitted.wYear,
            username);

            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(test));
            _js = _ser.ReadObject(ms) as JobStatus;
            _basedata = test;
            ms.Close();
            return true;

        }

        public bool ReadObject(String filepath)
        {
            try
            {
                // FileMode.Open needs the file to exist; a missing file lands in the
                // FileNotFoundException catch below.
                using (FileStream fs = new FileStream(filepath, FileMode.Open))
                {
                    _js = _ser.ReadObject(fs) as JobStatus;

                    // Rewinding lets the same stream be read again as text, so _basedata holds the
                    // stored JSON exactly.
                    fs.Position = 0;
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        _basedata = sr.ReadToEnd();
                        sr.Close();
                    }
                    fs.Close();
                }
                return true;
            }
            catch (NotSupportedException ex)
            {
                Logger.ErrorLogger(ex.ToString());
            }
            catch (ArgumentNullException ex)
            {
                Logger.ErrorLogger(ex.ToString());
            }
            catch (System.Security.SecurityException ex)
            {
                Logger.ErrorLogger(ex.ToString());
            }
            catch (FileNotFoundException ex)
            {
                Logger.ErrorLogger(ex.ToString());
            }
            catch (DirectoryNotFoundException ex)
            {
                Logger.ErrorLogger(ex.ToString());
            }
            catch (PathTooLongException ex)
            {
                Logger.ErrorLogger(ex.ToString());
            }
            catch (IOException ex)
            {
                Logger.ErrorLogger(ex.ToString());
            }
            catch (ArgumentOutOfRangeException ex)
            {
                Logger.ErrorLogger(ex.ToString());
            }
            catch (ArgumentException ex)
            {
                Logger.ErrorLogger(ex.ToString());
            }
            catch (OutOfMemoryException ex)
            {
                Logger.ErrorLogger(ex.ToString());
            }
            catch (Exception ex)
            {
                Logger.ErrorLogger(ex.ToString());
            }
            // Each catch above only logs and falls through, so any exception gives false. _js may
            // already be replaced if the failure came after parsing.
            return false;
        }

        public bool WriteObject()
        {
            // The name is recomputed from the current object. A restart object, with every time
            // field and the job id at 0, is written as <plugin> followed by 17 zeros, then
            // _0_0_restartjobinfo.Dat.
            if (!CreateFileName()) return false;

            try
            {
                // FileMode.Create overwrites an existing file, so two writes with the same job,
                // page, event and submit time keep only the last.
                using (FileStream fs = new FileStream(_filename, FileMode.Create))
                {
                    _ser.WriteObject(fs, _js);
                    fs.Close();
                }
                return true;
            }
            catch (NotSupportedException ex)
            {
                Logger.ErrorLogger(ex.ToString());
            }
            catch (ArgumentNullException ex)
            {
                Logger.ErrorLogger(ex.ToString());
            }
            catch (System.Security.SecurityException ex)
            {
                Logger.ErrorLogger(ex.ToString());
            }
            catch (FileNotFoundException ex)
            {
                Logger.ErrorLogger(ex.ToString());
            }
            catch (DirectoryNotFoundException ex)
            {
                Logger.ErrorLogger(ex.ToString());
            }
            catch (PathTooLongException ex)
            {
                Logger.ErrorLogger(ex.ToString());
            }
            catch (IOException ex)
            {
                Logger.ErrorLogger(ex.ToString());
            }
            catch (ArgumentOutOfRangeException ex)
            {
                Logger.ErrorLogger(ex.ToString());
            }
            catch (ArgumentException ex)
            {
                Logger.ErrorLogger(ex.ToString());
            }
            catch (System.Runtime.Serialization.InvalidDataContractException ex)
            {
                Logger.ErrorLogger(ex.ToString());
            }
            catch (System.Runtime.Serialization.SerializationException ex)
            {
                Logger.ErrorLogger(ex.ToString());
            }
            catch (QuotaExceededException ex)
            {
                Logger.ErrorLogger(ex.ToString());
            }
            catch (Exception ex)
            {
                Logger.ErrorLogger(ex.ToString());
            }
            return false;
        }
    }
}

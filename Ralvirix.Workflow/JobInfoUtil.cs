/*
 * Finds the PrintTicket for a job from its extension entries. A ready PrintTicket stored under the
 * caller's key wins. Otherwise the value under "InputXPSJobPrintTicket" is taken as a file path,
 * and the file is copied into memory, with retries, before being parsed. Returns null when neither
 * key is present.
 */
using System;
using System.IO;
using System.Printing;
using System.Threading;
using Ralvirix.Pslib.Util;

namespace Ralvirix.ClientPortal.Workflow
{
    public class JobInfoUtil
    {
        /// <summary>
        /// Number of open attempts in ReadTicket. There is a 100 ms pause after each failed attempt
        /// except the last, so a file that never opens costs about 900 ms of waiting before the
        /// final exception is rethrown.
        /// </summary>
        private const int FILEOPEN_MAXCOUNT = 10;
        
        public static PrintTicket GetPrintTicket(JobInfo jobInfo, string primaryTicketKey)
        {
            var dic = jobInfo.ExtentionInfoCollection;
            object ticketFileName;
            if (dic.TryGetValue(primaryTicketKey, out ticketFileName))
            {
                // The cast throws InvalidCastException if the entry under the primary key is not a
                // PrintTicket.
                return (PrintTicket)ticketFileName;
            }
            else if (dic.TryGetValue("InputXPSJobPrintTicket", out ticketFileName))
            {
                Logger.Debug((string)ticketFileName);

                return ReadTicket((string)ticketFileName);
            }
            return null;
        }

        private static PrintTicket ReadTicket(string printTicketFile)
        {
            var bufferSize = 8192;
            byte[] buffer = new byte[bufferSize];
            var ms = new MemoryStream();

            for (int i = 0; i < FILEOPEN_MAXCOUNT; i++)
            {
                try
                {
                    using (FileStream inputStream = new FileStream(printTicketFile, FileMode.Open))
                    {
                        int readSize = 0;
                        while ((readSize = inputStream.Read(buffer, 0, bufferSize)) > 0)
                        {
                            ms.Write(buffer, 0, readSize);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Debug(ex.Message);

                    if (i == FILEOPEN_MAXCOUNT - 1)
                    {
                        throw;
                    }

                    Thread.Sleep(100);
                    continue;
                }
                break;
            }

            // Rewinds the copy so PrintTicket parses it from the first byte.
            ms.Seek(0, SeekOrigin.Begin);

            return new PrintTicket(ms);
        }
    }
}

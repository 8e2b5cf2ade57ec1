using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Ralvirix.Pslib.Util;
using Ralvirix.Pslib.Util.WebClient;
using Ralvirix.Stubs.Snmp;

namespace Ralvirix.Pslib.PrintUtil
{
    /// <summary>
    /// Follows a printed job on the printer over SNMP v1 with the Job Monitoring MIB (RFC 2707)
    /// until the printer reports its end, and tells the user the outcome.
    /// </summary>
    public static class JobTracker
    {
        // jmJobIDEntry (jmJobIDTable, INDEX { jmJobSubmissionID }): 1.3.6.1.4.1.2699.1.1.1.2.1.1
        private static readonly uint[] JM_JOB_ID_JOB_SET_INDEX = { 1, 3, 6, 1, 4, 1, 2699, 1, 1, 1, 2, 1, 1, 2 };
        private static readonly uint[] JM_JOB_ID_JOB_INDEX = { 1, 3, 6, 1, 4, 1, 2699, 1, 1, 1, 2, 1, 1, 3 };
        // jmJobEntry (jmJobTable, INDEX { jmGeneralJobSetIndex, jmJobIndex }): 1.3.6.1.4.1.2699.1.1.1.3.1.1
        private static readonly uint[] JM_JOB_STATE = { 1, 3, 6, 1, 4, 1, 2699, 1, 1, 1, 3, 1, 1, 2 };

        // JmJobStateTC
        private const int STATE_CANCELED = 7;
        private const int STATE_ABORTED = 8;
        private const int STATE_COMPLETED = 9;

        // jmJobSubmissionID: octets 41-48 are the number that makes the ID unique
        private const int SUBMISSION_NUMBER_LENGTH = 8;

        // Wait for one SNMP response (milliseconds)
        private const int SNMP_TIMEOUT = 2000;

        private static readonly string NOTIFY_TITLE = "Job Tracking";

        /// <summary>
        /// Poll the printer for the job's state until it is completed, canceled or aborted, or the timeout passes,
        /// then notify the user of the outcome. Returns when the tracking ends.
        /// </summary>
        /// <param name="jobId">Job ID ("-1" if unknown): matched to the last 8 octets of jmJobSubmissionID when no track ID is given</param>
        /// <param name="trackId">Track ID put in the PrintTicket (JobTrackID): matched within jmJobSubmissionID</param>
        /// <param name="hostAddress">Printer's host address</param>
        /// <param name="printerName">Printer name (for the messages)</param>
        /// <param name="documentName">Document name (for the messages)</param>
        /// <param name="interval">Polling interval in seconds</param>
        /// <param name="timeout">Time to track the job in seconds</param>
        /// <param name="community">SNMP community name</param>
        public static void Start(string jobId, string trackId, string hostAddress, string printerName, string documentName, int interval, int timeout, string community)
        {
            if (string.IsNullOrEmpty(hostAddress))
            {
                Logger.Info(string.Format("Cannot track job because the host address of \"{0}\" is unknown.", printerName));
                return;
            }

            // A missing or non-numeric job ID becomes -1, which never matches by number. With no
            // track ID either, the job is never found and tracking runs until the timeout.
            int jobNumber;
            if (!int.TryParse(jobId, out jobNumber))
            {
                jobNumber = -1;
            }

            Logger.Info(string.Format("Start job tracking: JobID[{0}] TrackID[{1}] Host[{2}] Interval[{3}s] Timeout[{4}s]",
                jobId, trackId, hostAddress, interval, timeout));

            SnmpClient client = new SnmpClient(hostAddress, community, SNMP_TIMEOUT);
            // UTC keeps the deadline unaffected by local clock changes such as daylight saving.
            DateTime limit = DateTime.UtcNow.AddSeconds(timeout);
            int jobSetIndex = -1;
            int jobIndex = -1;
            // -1 is not a JmJobStateTC value, so the first state read is always logged.
            int lastState = -1;

            while (true)
            {
                try
                {
                    if (jobIndex < 0)
                    {
                        FindJob(client, trackId, jobNumber, out jobSetIndex, out jobIndex);
                    }
                    if (jobIndex >= 0)
                    {
                        int state = GetJobState(client, jobSetIndex, jobIndex);
                        if (state != lastState)
                        {
                            Logger.Debug(string.Format("jmJobState of job [{0}.{1}] is {2}", jobSetIndex, jobIndex, state));
                            lastState = state;
                        }
                        // Only these three states end tracking; any other state keeps the loop
                        // polling.
                        if (state == STATE_COMPLETED || state == STATE_CANCELED || state == STATE_ABORTED)
                        {
                            Notify(state, printerName, documentName);
                            return;
                        }
                    }
                }
                catch (SnmpException ex)
                {
                    // the job's row is gone (noSuchName) or the agent refused: look for the job again next time
                    Logger.Debug("SNMP request failed. " + ex.Message);
                    // Only SNMP errors drop the found row. Other failures keep it, so the next
                    // poll reads the same row again.
                    jobIndex = -1;
                }
                catch (Exception ex)
                {
                    Logger.Debug("SNMP request failed. " + ex.Message);
                }

                // The deadline is checked only after a poll, so even a zero or negative timeout
                // polls the printer once.
                TimeSpan remaining = limit - DateTime.UtcNow;
                if (remaining <= TimeSpan.Zero)
                {
                    break;
                }
                // The last sleep is cut to the time left, so one final poll runs at the deadline
                // before the loop ends.
                Thread.Sleep(TimeSpan.FromSeconds(Math.Min(interval, remaining.TotalSeconds)));
            }

            Logger.Info(string.Format("Job tracking timed out: JobID[{0}] TrackID[{1}]", jobId, trackId));
            ClientPortalNotifier.Warning(NOTIFY_TITLE,
                string.Format("The result of printing \"{0}\" on \"{1}\" could not be confirmed.", documentName, printerName), true);
        }

        /// <summary>
        /// Walk jmJobIDTable for the job: by the track ID within jmJobSubmissionID, else by the job ID in its last 8 octets.
        /// Of several matching rows the one with the newest jmJobIndex is taken.
        /// </summary>
        /// <param name="client">SNMP client</param>
        /// <param name="trackId">Track ID</param>
        /// <param name="jobNumber">Job ID, -1 if unknown</param>
        /// <param name="jobSetIndex">jmJobIDJobSetIndex of the job, -1 if not found</param>
        /// <param name="jobIndex">jmJobIDJobIndex of the job, -1 if not found</param>
        private static void FindJob(SnmpClient client, string trackId, int jobNumber, out int jobSetIndex, out int jobIndex)
        {
            jobSetIndex = -1;
            jobIndex = -1;

            uint[] setOid = JM_JOB_ID_JOB_SET_INDEX;
            uint[] indexOid = JM_JOB_ID_JOB_INDEX;
            while (true)
            {
                IList<Variable> row;
                try
                {
                    row = client.GetNext(setOid, indexOid);
                }
                catch (SnmpException ex)
                {
                    // In SNMP v1, noSuchName from GetNext means there is nothing after the given
                    // OID.
                    if (ex.ErrorStatus == SnmpException.NoSuchName)
                    {
                        break;  // end of the MIB view
                    }
                    throw;
                }

                // The next GetNext starts from the OIDs just returned, so both columns are walked
                // row by row in step.
                setOid = row[0].Oid;
                indexOid = row[1].Oid;
                // Each column is checked on its own, because GetNext moves past the end of a
                // column into whatever follows it.
                if (!IsUnder(setOid, JM_JOB_ID_JOB_SET_INDEX) || !IsUnder(indexOid, JM_JOB_ID_JOB_INDEX))
                {
                    break;  // past the end of jmJobIDTable
                }

                // Everything after the column OID is the jmJobSubmissionID index. IsMatch looks
                // only for the track ID anywhere in it or at its trailing octets, so extra leading
                // sub-identifiers don't change the result.
                string submissionId = IndexToString(indexOid, JM_JOB_ID_JOB_INDEX.Length);
                if (IsMatch(submissionId, trackId, jobNumber))
                {
                    int index = Convert.ToInt32(row[1].Value);
                    Logger.Debug(string.Format("Job found: jmJobSubmissionID[{0}] jmJobIndex[{1}]", submissionId, index));
                    // Strictly greater keeps the row with the highest jmJobIndex, taken as the
                    // newest job when a track ID or job number matches more than one row; on a tie
                    // the first row walked wins.
                    if (index > jobIndex)
                    {
                        jobSetIndex = Convert.ToInt32(row[0].Value);
                        jobIndex = index;
                    }
                }
            }
        }

        /// <summary>
        /// Get jmJobState of a job.
        /// </summary>
        /// <param name="client">SNMP client</param>
        /// <param name="jobSetIndex">jmGeneralJobSetIndex</param>
        /// <param name="jobIndex">jmJobIndex</param>
        /// <returns>JmJobStateTC value</returns>
        private static int GetJobState(SnmpClient client, int jobSetIndex, int jobIndex)
        {
            uint[] oid = new uint[JM_JOB_STATE.Length + 2];
            JM_JOB_STATE.CopyTo(oid, 0);
            // The instance OID is jmJobState followed by jmGeneralJobSetIndex and jmJobIndex, the
            // table's INDEX order.
            oid[JM_JOB_STATE.Length] = (uint)jobSetIndex;
            oid[JM_JOB_STATE.Length + 1] = (uint)jobIndex;

            IList<Variable> result = client.Get(oid);
            return Convert.ToInt32(result[0].Value);
        }

        /// <summary>
        /// Does the submission ID belong to the job?
        /// </summary>
        /// <param name="submissionId">jmJobSubmissionID</param>
        /// <param name="trackId">Track ID</param>
        /// <param name="jobNumber">Job ID, -1 if unknown</param>
        /// <returns>True: the job's row</returns>
        private static bool IsMatch(string submissionId, string trackId, int jobNumber)
        {
            if (!string.IsNullOrEmpty(trackId))
            {
                // When a track ID is given, the job number is ignored. The match is an ordinal
                // substring search.
                return submissionId.IndexOf(trackId, StringComparison.Ordinal) >= 0;
            }
            if (jobNumber < 0 || submissionId.Length < SUBMISSION_NUMBER_LENGTH)
            {
                return false;
            }
            int number;
            // The last 8 octets must parse as the job number. For example, a submission ID ending
            // in "00000123" matches job ID "123".
            return int.TryParse(submissionId.Substring(submissionId.Length - SUBMISSION_NUMBER_LENGTH), out number)
                && number == jobNumber;
        }

        /// <summary>
        /// The octets of an OCTET STRING index (one sub-identifier each) as text.
        /// </summary>
        /// <param name="oid">Instance OID</param>
        /// <param name="start">Position of the index in the OID</param>
        /// <returns>Index text</returns>
        private static string IndexToString(uint[] oid, int start)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = start; i < oid.Length; i++)
            {
                // Each sub-identifier becomes one character from 0 to 255, taken from its low
                // byte.
                builder.Append((char)(oid[i] & 0xFF));
            }
            return builder.ToString();
        }

        private static bool IsUnder(uint[] oid, uint[] prefix)
        {
            // An OID equal to the prefix is the column itself, not an instance, so it must be
            // strictly longer.
            if (oid.Length <= prefix.Length)
            {
                return false;
            }
            for (int i = 0; i < prefix.Length; i++)
            {
                if (oid[i] != prefix[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Tell the user how the job ended.
        /// </summary>
        /// <param name="state">Final JmJobStateTC value</param>
        /// <param name="printerName">Printer name</param>
        /// <param name="documentName">Document name</param>
        private static void Notify(int state, string printerName, string documentName)
        {
            switch (state)
            {
                case STATE_COMPLETED:
                    ClientPortalNotifier.Info(NOTIFY_TITLE,
                        string.Format("\"{0}\" has been printed on \"{1}\".", documentName, printerName));
                    break;
                case STATE_CANCELED:
                    ClientPortalNotifier.Warning(NOTIFY_TITLE,
                        string.Format("Printing \"{0}\" on \"{1}\" was canceled.", documentName, printerName), true);
                    break;
                // Only an aborted job reaches here, since Start calls this for completed, canceled
                // or aborted only.
                default:
                    ClientPortalNotifier.Error(NOTIFY_TITLE,
                        string.Format("Printing \"{0}\" on \"{1}\" was aborted.", documentName, printerName));
                    break;
            }
        }
    }
}

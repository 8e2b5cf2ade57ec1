/*
 * Holds fixed string keys for extension information, such as start and end times, PSLib log and
 * print ticket file names, output, print tickets, job info, the roll-up document and bind job
 * information.
 */
using System.Printing;

namespace Ralvirix.ClientPortal.DrvInputParts
{
    static class ExtentionInfoConsts
    {
        internal static readonly string START_TIME = "StartTime";
        internal static readonly string END_TIME = "EndTime";
        internal static readonly string PSLIB_FULL_LOG_FILE_NAME = "PSLibFullLogFileName";
        internal static readonly string PSLIB_FULL_PT_FILE_NAME = "PSLibFullPtFileName";
        internal static readonly string OUTPUT = "Output";
        internal static readonly string RALVIRIX_PRINT_TICKET = "RalvirixPrintTicket";
        internal static readonly string PUBLIC_PRINT_TICKET = "PublicPrintTicket";
        internal static readonly string JOB_INFO_1 = "JobInfo1";
        internal static readonly string ROLL_UP_DOCUMENT = "RollUpDocument";
        internal static readonly string BIND_JOB_INFO = "BindJobInfo";
        internal static readonly string INPUT_XPS_JOB_PRINTTICKET = "InputXPSJobPrintTicket";
        /// <summary>
        /// Unlike the job-level key above it, this key's value ends in "List" even though the
        /// constant's name does not.
        /// </summary>
        internal static readonly string INPUT_XPS_PAGE_PRINTTICKET = "InputXPSPagePrintTicketList";
    }
}

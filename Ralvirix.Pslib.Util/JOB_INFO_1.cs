/*
 * Plain structs for a print job record and its time stamp. The sender keys jobs by JobId and
 * Submitted's year-to-second fields.
 */
namespace Ralvirix.Pslib.Util {
    public struct JOB_INFO_1 {
        public uint JobId;
        public string pPrinterName;
        public string pMachineName;
        public string pUserName;
        public string pDocument;
        public string pDatatype;
        public string pStatus;
        public uint Status;
        public uint Priority;
        public uint Position;
        public uint TotalPages;
        public uint PagesPrinted;
        /// <summary>
        /// Milliseconds and day of week are not part of the sender's job keys.
        /// </summary>
        public SYSTEMTIME Submitted;
    }
    
    public struct SYSTEMTIME {
        public short wYear;
        public short wMonth;
        public short wDayOfWeek;
        public short wDay;
        public short wHour;
        public short wMinute;
        public short wSecond;
        public short wMilliseconds;
    }
}

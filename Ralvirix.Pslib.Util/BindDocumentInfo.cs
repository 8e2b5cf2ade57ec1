using System.Collections.Generic;

namespace Ralvirix.Pslib.Util
{
    /// <summary>
    /// Document information class
    /// </summary>
    public class BindDocumentInfo
    {
        /// <summary>
        /// Initialised so a new instance never has a null PageInfoList. The setter can still
        /// replace it with null, as BindJobInfo.Dispose does.
        /// </summary>
        private List<BindPageInfo> _pageInfoList = new List<BindPageInfo>();

        /// <summary>
        /// Document information class constructor
        /// </summary>
        /// <param name="inputFileName">Job information</param>
        /// <param name="jobInfo1">Job property</param>
        /// <param name="documentName">Document name</param>
        /// <param name="inputXPSJobPrintTicket">XPS job ticket</param>
        public BindDocumentInfo(string inputFileName, JOB_INFO_1 jobInfo1, string documentName , string inputXPSJobPrintTicket)
        {
            // The constructor leaves PageInfoList empty, so pages have to be added after
            // construction.
            this.InputFileName = inputFileName;
            this.JobInfo1 = jobInfo1;
            this.DocumentName = documentName;
            this.InputXPSJobPrintTicket = inputXPSJobPrintTicket;
        }

        /// <summary>
        /// Job information
        /// </summary>
        public string InputFileName { get; set; }
 
        /// <summary>
        /// Job property
        /// </summary>
        public JOB_INFO_1 JobInfo1
        {
            get;
            set;
        }
 
        /// <summary>
        /// Document name
        /// </summary>
        public string DocumentName
        {
            get;
            set;
        }
 
        /// <summary>
        /// XPS job ticket
        /// </summary>
        public string InputXPSJobPrintTicket
        {
            get;
            set;
        }
 
        /// <summary>
        /// A list for storing page information
        /// Note : This list is as large as the number of pages in the document.
        /// </summary>
        public List<BindPageInfo> PageInfoList
        {
            get {
                return _pageInfoList;
            }
            set {
                _pageInfoList = value;
            }
        }
    }
}

/*
 * Holds one job's state: its document and input file names, the page files added so far, the
 * current status and page counter, and a keyed collection of extension values. The fields start
 * non-null, so JobManager can set the status and append pages on a fresh instance without creating
 * them first.
 */
using System.Collections.Generic;

namespace Ralvirix.ClientPortal.Workflow
{
    public class JobInfo
    {
        private List<string> _inputPageFileNameList = new List<string>();
        private JobStatus _jobStatus = new JobStatus();
        private volatile Dictionary<string, object> _extentionInfoCollection = new Dictionary<string, object>();
        public string DocumentName { get; set; }
        public string InputFileName { get; set; }
        public List<string> InputPageFileNameList
        {
            get
            {
                return _inputPageFileNameList;
            }
            set
            {
                _inputPageFileNameList = value;
            }
        }
        public JobStatus JobStatus
        {
            get
            {
                return _jobStatus;
            }
            set
            {
                _jobStatus = value;
            }
        }
        public Dictionary<string, object> ExtentionInfoCollection
        {
            get
            {
                return _extentionInfoCollection;
            }
            set
            {
                _extentionInfoCollection = value;
            }
        }

    }
    
    public class JobStatus
    {
        public JobStatusParameter JobStatusParameter { get; set; }
        /// <summary>
        /// Starts at 0 in JobManager.AddJob and is incremented by one on each AddPage.
        /// </summary>
        public int Page { get; set; }
    }
}

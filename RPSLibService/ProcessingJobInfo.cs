using System;

namespace Ralvirix.ClientPortal.RPSLibService
{
    /// <summary>
    /// Job ID and document path.
    /// </summary>
    public class ProcessingJobInfo
    {
        /// <summary>
        /// Job ID
        /// </summary>
        public UInt32 jobid;
        /// <summary>
        /// Document path
        /// </summary>
        public String documentpath;
    }
}

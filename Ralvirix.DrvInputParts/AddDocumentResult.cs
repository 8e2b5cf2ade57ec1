using System;

namespace Ralvirix.ClientPortal.DrvInputParts
{
    /// <summary>
    /// Numeric values are explicit, so callers that store or compare them as integers keep working.
    /// </summary>
    public enum AddDocumentResult
    {
        Success = 0,                // Success
        Failed = 1,                 // Failed
        Failed_OutOfMemory = 2,     // Sourcefile size too big to Workflow(Over 2GB),
        Failed_ExceptionOccured = 3 // Exception occured in Copy process
    }
}

using System.Collections.Generic;

namespace Ralvirix.Pslib.PrintUtil
{
    /// <summary>
    /// One physical page side of a print job: the logical page(s) printed on it and the copy it belongs to.
    /// </summary>
    public class PhysicalPage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logicalPageNumbers">logical page numbers printed on this side (1 based)</param>
        /// <param name="copyNumber">copy this side belongs to (1 based)</param>
        public PhysicalPage(List<int> logicalPageNumbers, int copyNumber)
        {
            // The list is stored as given, not copied. Expand never adds to a side list after
            // handing it over here; it starts a new list instead.
            LogicalPageNumbers = logicalPageNumbers;
            CopyNumber = copyNumber;
        }

        /// <summary>
        /// Logical page numbers printed on this side (1 based).
        /// </summary>
        public List<int> LogicalPageNumbers { get; private set; }

        /// <summary>
        /// Copy this side belongs to (1 based).
        /// </summary>
        public int CopyNumber { get; private set; }
    }
}

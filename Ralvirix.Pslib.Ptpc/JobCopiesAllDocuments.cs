/*
 * Carries the integer MaxValue parsed from a capabilities document; null when absent.
 */
namespace Ralvirix.Pslib.Ptpc
{
    public class JobCopiesAllDocuments
    {
        public int? MaxValue { get; internal set; }
    }
}

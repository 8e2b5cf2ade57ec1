/*
 * Plain holder that PageResolutionTicket reads and writes; the ticket treats a null property as
 * not set.
 */
namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    public class PageResolutionSettings
    {
        public PageResolution? Resolution
        {
            set;
            get;
        }

        public int? ResolutionX
        {
            set;
            get;
        }

        public int? ResolutionY
        {
            set;
            get;
        }
    }
}

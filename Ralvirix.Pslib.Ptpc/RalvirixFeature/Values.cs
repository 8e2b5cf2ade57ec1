/*
 * Pairs a Before and an After string that only code in this assembly can create or change.
 */
namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    public class Values
    {
        internal Values(string before, string after)
        {
            Before = before;
            After = after;
        }

        public string Before { get; internal set; }
        public string After { get; internal set; }
    }
}

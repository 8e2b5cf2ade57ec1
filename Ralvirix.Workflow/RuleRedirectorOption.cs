/*
 * Holds a list of entries, each pairing a Result string with an integer Next value.
 */
using System.Collections.Generic;

namespace Ralvirix.ClientPortal.Workflow
{
    public class RuleRedirectorOption
    {
        public List<RedirectInfo> RedirectInfoCollection { get; set; }
    }

    public class RedirectInfo
    {
        public string Result { get; set; }
        public int Next { get; set; }
    }
}

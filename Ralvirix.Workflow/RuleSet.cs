/*
 * Defines the rule objects built by FlowPartsCreator. Each RuleSet holds its rule's Id, an
 * optional NextId, start and end flags, a redirector flag, and its condition and action plugins.
 * Result starts null, and FlowPartsCreator does not set it.
 */
using System.Collections.Generic;

namespace Ralvirix.ClientPortal.Workflow
{
    /// <summary>
    /// Convert "Rule" element information when creating "RuleSet"
    /// </summary>
    public class RuleSet
    {
        public int Id { get; set; }
        public int? NextId { get; set; }
        public bool Start { get; set; }
        public bool End { get; set; }
        public object Result { get; set; }
        public ConditionParts ConditionParts { get; set; }
        public ActionParts ActionParts { get; set; }
        public bool IsExistingRuleRedirector { get; set; }
    }

    public class ConditionParts
    {
        public string Relation { get; set; }
        public List<IConditionPart> Conditions { get; set; }
    }

    public class ActionParts
    {
        public List<IActionPart> Actions { get; set; }
    }
}

/*
 * Turns the rules returned by CheckRulesObject into RuleSet objects whose conditions and actions
 * are plugin instances. For each condition or action entry, it loads an assembly named from the
 * entry's Type and creates the first public concrete class there that implements IConditionPart or
 * IActionPart. It then copies the entry's settings into that instance, using defaults for missing
 * or unknown values, subscribes the instance to all four events of the given JobEventHandle, and
 * calls Prepare when Initalize is set. A plugin that cannot be loaded, or that has no matching
 * class, ends the whole build with an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Ralvirix.ClientPortal.RuleDefinitions;
using Ralvirix.Pslib.Util;
using Action = Ralvirix.ClientPortal.RuleDefinitions.Action;
using System.Xml.Serialization;


namespace Ralvirix.ClientPortal.Workflow.PartsCreator
{
    internal class FlowPartsCreator : PartsChecker
    {
        /// <summary>
        /// These are the exact enum member names that CreateConditionParts accepts for Relation;
        /// the comparison is case-sensitive.
        /// </summary>
        private static readonly string RELATION_OR = ConditonRelation.OR.ToString();
        private static readonly string RELATION_AND = ConditonRelation.AND.ToString();

        private bool _initalize;
        /// <summary>
        /// When true, each part's Prepare is called right after it is subscribed to the job events.
        /// When false, parts are created and wired but not prepared.
        /// </summary>
        public bool Initalize
        {
            get
            {
                return _initalize;
            }
            set
            {
                _initalize = value;
            }
        }

        /// <summary>
        /// Builds one RuleSet per Rule, in file order, and creates fresh part instances every time
        /// it is called. All parts subscribe to the one handle, with each rule's conditions ahead
        /// of its actions and rules in order, so for any single event handlers fire in that same
        /// order.
        /// </summary>
        public List<RuleSet> CreateRuleSetList(JobEventHandle jobEventHandle)
        {
            Logger.Debug("--start--");
            //check and rule object 
            Rules rules = CheckRulesObject(Directory.GetCurrentDirectory(), false);
            List<RuleSet> ruleSetList = new List<RuleSet>();

            //ruleSet divid opration
            foreach (Rule r in rules.RuleSet)
            {
                RuleSet ruleSet = new RuleSet();
                ruleSet.Id = r.Id;
                ruleSet.NextId = r.NextId;
                ruleSet.Start = r.Start;
                ruleSet.End = r.End;
                ruleSet.ConditionParts = CreateConditionParts(r, jobEventHandle);
                ruleSet.ActionParts = CreateActionParts(r, jobEventHandle);
                ruleSet.IsExistingRuleRedirector = r.IsExistingRuleRedirector;
                ruleSetList.Add(ruleSet);
            }
            Logger.Debug("--end--");
            return ruleSetList;
        }
        /// <summary>
        /// Returns null when the rule has no condition section. Relation is kept only if it is
        /// exactly "AND" or "OR"; null or anything else, such as "or" or "XOR", becomes "AND".
        /// </summary>
        private ConditionParts CreateConditionParts(Rule rule, JobEventHandle jobEventHandle)
        {
            if (rule.ConditionParts == null)
            {
                return null;
            }
            ConditionParts conditionParts = new ConditionParts();
            conditionParts.Relation = rule.ConditionParts.Relation;
            if (conditionParts.Relation == null)
            {
                conditionParts.Relation = RELATION_AND;
            }
            else if (!conditionParts.Relation.Equals(RELATION_AND) && !conditionParts.Relation.Equals(RELATION_OR))
            {
                conditionParts.Relation = RELATION_AND;
            }
            conditionParts.Conditions = CreateConditions(rule, jobEventHandle);
            return conditionParts;
        }

        /// <summary>
        /// Creates one plugin per condition, in order, skipping any whose Type equals the
        /// ConditionType.None name. The result can therefore be shorter than the rule's list, or
        /// empty. Each condition's Type must be non-null, or the Equals call throws.
        /// </summary>
        private List<IConditionPart> CreateConditions(Rule rule, JobEventHandle jobEventHandle)
        {
            List<IConditionPart> conditionPartsList = new List<IConditionPart>();
            foreach (Condition condition in rule.ConditionParts.Conditions)
            {
                if (condition.Type.Equals(ConditionType.None.ToString()))
                {
                    continue;
                }

                IConditionPart conditionPart = null;

                // The assembly path is PARTS_ASSEMBLY_NAME_FORMAT with the Type filled in, and
                // LoadFrom resolves a relative path against the current directory. Requesting the
                // same path again returns the already-loaded assembly, but each condition still
                // gets its own new instance.
                var partsAssemblyName = string.Format(PartsCreator.PARTS_ASSEMBLY_NAME_FORMAT, condition.Type);
                Assembly partsAssembly = Assembly.LoadFrom(partsAssemblyName);

                if (partsAssembly == null)
                {
                    // assembly not found
                    string errorText = string.Format("The plugin module [{0}] is not found.", partsAssemblyName);
                    Logger.Error(errorText);
                    throw new Exception(errorText);
                }                
                
                try
                {
                    // The first matching type, in the order GetTypes returns them, is used, and
                    // the interface is matched by its full name string. If an assembly holds
                    // several implementations, that order decides which one is used.
                    foreach (Type type in partsAssembly.GetTypes())
                    {
                        if (type.IsClass && type.IsPublic && !type.IsAbstract
                        && type.GetInterface("Ralvirix.ClientPortal.Workflow.IConditionPart") != null)
                        {
                            conditionPart = (IConditionPart)partsAssembly.CreateInstance(type.FullName);
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors from GetTypes or CreateInstance are rethrown as a plain Exception
                    // that carries only the original message.
                    string errorText = string.Format("Exception occured. {0}", ex.Message);
                    Logger.Error(errorText);
                    throw new Exception(errorText);
                }

                if (conditionPart == null)
                {
                    // Plugin class not found
                    string errorText = string.Format("The plugin module \"{0}\" is not found.", partsAssemblyName);
                    Logger.Error(errorText);
                    throw new Exception(errorText);
                }

                // An empty Detail is stored as null, so the part sees a single value meaning no
                // detail.
                if (string.IsNullOrEmpty(condition.Detail))
                {
                    conditionPart.TypeDetail = null;
                }
                else
                {
                    conditionPart.TypeDetail = condition.Detail;
                }
                conditionPart.Value = condition.Value;

                // Enum.IsDefined on a string is case-sensitive, so a Scope that is not an exact
                // member name, for example one in different letter case, falls back to All just as
                // a missing Scope does.
                if (!string.IsNullOrEmpty(condition.Scope))
                {
                    if (Enum.IsDefined(typeof(ConditionScope), condition.Scope))
                    {
                        conditionPart.Scope = (ConditionScope)Enum.Parse(typeof(ConditionScope), condition.Scope);
                    }
                    else
                    {
                        conditionPart.Scope = ConditionScope.All;
                    }
                }
                else
                {
                    conditionPart.Scope = ConditionScope.All;
                }

                // Pages is a comma-separated list that is parsed with int.Parse and appended to
                // the part's Pages. For example, "1,3,5" adds 1, 3 and 5, and spaces around the
                // numbers are accepted. An empty string or "1,,3" throws FormatException and stops
                // the build.
                if (condition.Pages != null)
                {
                    string[] pageArray = condition.Pages.Split(',');
                    foreach (string page in pageArray)
                    {
                        int number = int.Parse(page);
                        conditionPart.Pages.Add(number);
                    }
                }

                // Operator falls back to EqualTo under the same case-sensitive rules as Scope.
                if (!string.IsNullOrEmpty(condition.Operator))
                {
                    if (Enum.IsDefined(typeof(ConditionOperator), condition.Operator))
                    {
                        conditionPart.Operator = (ConditionOperator)Enum.Parse(typeof(ConditionOperator), condition.Operator);
                    }
                    else
                    {
                        conditionPart.Operator = ConditionOperator.EqualTo;
                    }
                }
                else
                {
                    conditionPart.Operator = ConditionOperator.EqualTo;
                }

                string optionFileName = condition.Option;
                //If there is a option file.
                if (!string.IsNullOrEmpty(optionFileName))
                {
                    // A bare file name is placed in the directory returned by GetRuleFilePath,
                    // joined with a backslash, so "opt.xml" becomes that directory followed by
                    // \opt.xml. A name with any directory part, relative or absolute, is used
                    // unchanged.
                    string directoryName = Path.GetDirectoryName(optionFileName);
                    if (string.IsNullOrEmpty(directoryName))
                    {
                        //If the option is not specified a directory,  Create a file path based on the rule file path
                        string currentDirectory = GetRuleFilePath();
                        optionFileName = string.Format(@"{0}\{1}", currentDirectory, optionFileName);
                    }
                    conditionPart.OptionFilePath = optionFileName;
                }

                
                // Subscribing the part to all four events is what lets JobManager's AddJob,
                // AddPage, EndJob and CancelJob reach it. These subscriptions are never removed
                // here.
                jobEventHandle.PageAdded += new PageAddedEventHandler(conditionPart.OnAddedPage);
                jobEventHandle.JobAdded += new JobAddedEventHandler(conditionPart.OnAddedJob);
                jobEventHandle.JobEnd += new JobEndEventHandler(conditionPart.OnEndJob);
                jobEventHandle.JobCancel += new JobCancelEventHandler(conditionPart.OnCancelJob);

                if (Initalize)
                {
                    conditionPart.Prepare();
                }

                conditionPartsList.Add(conditionPart);
            }
            return conditionPartsList;
        }

        /// <summary>
        /// Always returns an ActionParts, unlike CreateConditionParts. CreateActions reads
        /// rule.ActionParts without a null check, so each rule needs an action section.
        /// </summary>
        private ActionParts CreateActionParts(Rule rule, JobEventHandle jobEventHandle)
        {
            ActionParts actionParts = new ActionParts();
            actionParts.Actions = CreateActions(rule, jobEventHandle);
            return actionParts;
        }

        /// <summary>
        /// Creates one plugin per action, in order, with no skip for a None type. Assembly loading
        /// and class selection follow the same rules as for conditions.
        /// </summary>
        private List<IActionPart> CreateActions(Rule rule, JobEventHandle jobEventHandle)
        {
            List<IActionPart> actionPartsList = new List<IActionPart>();
            foreach (Action action in rule.ActionParts.Actions)
            {
                IActionPart actionPart = null;

                var partsAssemblyName = string.Format(PartsCreator.PARTS_ASSEMBLY_NAME_FORMAT, action.Type);
                Assembly partsAssembly = Assembly.LoadFrom(partsAssemblyName);

                if (partsAssembly == null)
                {
                    // assembly not found
                    string errorText = string.Format("The plugin module [{0}] is not found.", partsAssemblyName);
                    Logger.Error(errorText);
                    throw new Exception(errorText);
                }

                try
                {
                    foreach (Type type in partsAssembly.GetTypes())
                    {
                        if (type.IsClass && type.IsPublic && !type.IsAbstract && type.GetInterface("Ralvirix.ClientPortal.Workflow.IActionPart") != null)
                        {
                            actionPart = (IActionPart)partsAssembly.CreateInstance(type.FullName);
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    string errorText = string.Format("Exception occured. {0}", ex.Message);
                    Logger.Error(errorText);
                    throw new Exception(errorText);
                }

                if (actionPart == null)
                {
                    // Plugin class not found
                    string errorText = string.Format("The plugin module \"{0}\" is not found.", partsAssemblyName);
                    Logger.Error(errorText);
                    throw new Exception(errorText);
                }

                // Option file names are resolved exactly as for conditions: a bare name goes under
                // the rule file directory.
                string optionFileName = action.Option;
                //If there is a option file.
                if (!string.IsNullOrEmpty(optionFileName))
                {
                    string directoryName = Path.GetDirectoryName(optionFileName);
                    if (string.IsNullOrEmpty(directoryName))
                    {
                        //If the option is not specified a directory,  Create a file path based on the rule file path
                        string currentDirectory = GetRuleFilePath();
                        optionFileName = string.Format(@"{0}\{1}", currentDirectory, optionFileName);
                    }
                    actionPart.OptionFilePath = optionFileName;
                }

                // Scope falls back to ActionScope.All when it is missing or is not an exact,
                // case-sensitive member name.
                if (!string.IsNullOrEmpty(action.Scope))
                {
                    if (Enum.IsDefined(typeof(ActionScope), action.Scope))
                    {
                        actionPart.Scope = (ActionScope)Enum.Parse(typeof(ActionScope), action.Scope);
                    }
                    else
                    {
                        actionPart.Scope = ActionScope.All;
                    }
                }
                else
                {
                    actionPart.Scope = ActionScope.All;
                }

                // Pages is parsed as for conditions, so an empty element throws FormatException.
                if (action.Pages != null)
                {
                    string[] pageArray = action.Pages.Split(',');
                    foreach (string page in pageArray)
                    {
                        int number = int.Parse(page);
                        actionPart.Pages.Add(number);
                    }
                }

                // Every action is stamped with its rule's Id and NextId, so all actions of one
                // rule share them; IsEnd starts false.
                actionPart.Id = rule.Id;
                actionPart.NextId = rule.NextId;
                actionPart.IsEnd = false;

                // These subscriptions are made after this rule's condition subscriptions, so for
                // any single event the rule's conditions are notified before its actions.
                jobEventHandle.PageAdded += new PageAddedEventHandler(actionPart.OnAddedPage);
                jobEventHandle.JobAdded += new JobAddedEventHandler(actionPart.OnAddedJob);
                jobEventHandle.JobEnd += new JobEndEventHandler(actionPart.OnEndJob);
                jobEventHandle.JobCancel += new JobCancelEventHandler(actionPart.OnCancelJob);

                if (Initalize)
                {
                    actionPart.Prepare();
                }

                actionPartsList.Add(actionPart);
            }
            return actionPartsList;
        }
    }
}

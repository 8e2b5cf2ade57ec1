/*
 * Runs the rule check on small rule files written into a temporary copy of the example folder and
 * asserts which error it reports. The constructor copies every example file into a fresh folder
 * for each test instance. Option files named by the parts, such as PrintOption.xml, are therefore
 * found beside the written Test.xml. Check points the process-wide RuleFileName app setting at
 * that file and expects CheckRulesObject to throw. AssertRuleError then checks the exception code
 * and looks for an entry in the checker's RuleError list that ends with the expected message.
 */
using System.IO;
using Ralvirix.ClientPortal.Workflow;
using Ralvirix.ClientPortal.Workflow.PartsCreator;
using Ralvirix.Workflow.Properties;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The rule check that every job's flow is built behind (FlowPartsCreator derives from PartsChecker).
    /// </summary>
    public class PartsCheckerTests
    {
        /// <summary>
        /// A single Print action that refers to PrintOption.xml from the example folder; most rules
        /// below reuse it, so only their id, next, start and end attributes differ.
        /// </summary>
        private const string Print = "<ActionParts><Actions><Action type=\"Print\"><Option>PrintOption.xml</Option></Action></Actions></ActionParts>";
        /// <summary>
        /// An AND condition part with one EcoCheck condition; placed in front of a redirector
        /// action it gives that rule the condition the redirector needs.
        /// </summary>
        private const string EcoCheck = "<ConditionParts relation=\"AND\"><Conditions><Condition type=\"EcoCheck\"><Option>EcoCheckOption.xml</Option></Condition></Conditions></ConditionParts>";
        /// <summary>
        /// A RuleRedirector action on its own, with no condition part, which the check rejects.
        /// </summary>
        private const string Redirect = "<ActionParts><Actions><Action type=\"RuleRedirector\"><Option>RuleRedirectorOption.xml</Option></Action></Actions></ActionParts>";

        // The check looks for the plug-ins beside the program.
        private readonly string _pluginFolder = TestEnvironment.BinFolder;
        /// <summary>
        /// xUnit constructs the class again for every fact, so each test gets its own folder and
        /// its own Test.xml.
        /// </summary>
        private readonly string _ruleFolder = TestEnvironment.NewFolder();
        private readonly PartsChecker _checker = new PartsChecker();

        public PartsCheckerTests()
        {
            foreach (string file in Directory.GetFiles(TestEnvironment.ExampleFolder))
            {
                // Only top-level files are copied, by file name; subfolders of the example folder
                // are not.
                File.Copy(file, Path.Combine(_ruleFolder, Path.GetFileName(file)));
            }
        }

        /// <summary>
        /// Builds one Rule element; bool.ToString gives True or False, which is lowered to true or
        /// false. For example, Rule(1, 2, true, false, Print) gives a start rule with id 1 whose
        /// next is 2.
        /// </summary>
        private static string Rule(int id, int next, bool start, bool end, string parts)
        {
            return string.Format("<Rule id=\"{0}\" next=\"{1}\" start=\"{2}\" end=\"{3}\">{4}</Rule>",
                id, next, start.ToString().ToLower(), end.ToString().ToLower(), parts);
        }

        private RuleFileException Check(params string[] rules)
        {
            string ruleFile = Path.Combine(_ruleFolder, "Test.xml");
            // Always overwrites the same Test.xml, wrapping the joined rules in a RuleSet after a
            // DrvInput input element.
            File.WriteAllText(ruleFile, "<Rules><Input type=\"DrvInput\"/><RuleSet>" + string.Join("", rules) + "</RuleSet></Rules>");
            Ralvirix.ClientPortal.RuleBasedApp.Program.SetAppSetting("RuleFileName", ruleFile);
            // Assert.Throws fails the test if the check returns normally, so Check suits only rule
            // sets that must be rejected.
            return Assert.Throws<RuleFileException>(() => _checker.CheckRulesObject(_pluginFolder, false));
        }

        private void AssertRuleError(RuleFileException ex, string message)
        {
            Assert.Equal(RuleFileExceptionCode.InvaliedRuleFile, ex.code);
            // Matched by suffix, so any text ahead of the resource message in an entry is ignored;
            // one matching entry among all collected errors is enough.
            Assert.Contains(_checker.RuleError, e => e.EndsWith(message));
        }

        [Fact]
        public void TheExampleRuleFilePasses()
        {
            Ralvirix.ClientPortal.RuleBasedApp.Program.SetAppSetting("RuleFileName", Path.Combine(_ruleFolder, "RuleFile.xml"));
            // The example file holds three rules, and PathResult lists each path from the start:
            // here rule 1 leads to rule 2 and to rule 3.
            Assert.Equal(3, _checker.CheckRulesObject(_pluginFolder, false).RuleSet.Count);
            Assert.Contains("Start->1->2", _checker.PathResult);
            Assert.Contains("Start->1->3", _checker.PathResult);
        }

        [Fact]
        public void StartAndEndRulesAreRequiredOnce()
        {
            // First there is no start rule, then two start rules, then no end rule at all, because
            // rule 2 points back to rule 1.
            AssertRuleError(Check(Rule(1, 2, false, false, Print), Rule(2, 0, false, true, Print)), Resources.String_ChkRule_StartNothing);
            AssertRuleError(Check(Rule(1, 2, true, false, Print), Rule(2, 0, true, true, Print)), Resources.String_ChkRule_MultiStart);
            AssertRuleError(Check(Rule(1, 2, true, false, Print), Rule(2, 1, false, false, Print)), Resources.String_ChkRule_EndNothing);
        }

        [Fact]
        public void IdsAndNextIdsMustMatchExistingRules()
        {
            // Id 2 appears twice in the first set; in the second, rule 1 points to id 5, which no
            // rule has.
            AssertRuleError(Check(Rule(1, 2, true, false, Print), Rule(2, 0, false, true, Print), Rule(2, 0, false, true, Print)), Resources.String_ChkRule_IdSame);
            AssertRuleError(Check(Rule(1, 5, true, false, Print), Rule(2, 0, false, true, Print)), Resources.String_ChkRule_NextNothing_1);
        }

        [Fact]
        public void ALoopIsFound()
        {
            // Rules 1 and 2 point at each other, while end rule 3 is never reached. The loop
            // message is collected in LoopRuleError, not RuleError, and is matched with Contains
            // rather than by suffix.
            var ex = Check(Rule(1, 2, true, false, Print), Rule(2, 1, false, false, Print), Rule(3, 0, false, true, Print));
            Assert.Equal(RuleFileExceptionCode.InvaliedRuleFile, ex.code);
            Assert.Contains(_checker.LoopRuleError, e => e.Contains(Resources.String_ChkRule_InfiniteLoop_1));
        }

        [Fact]
        public void ARuleRedirectorNeedsAConditionAndStandsAlone()
        {
            // Rule 1 holds a RuleRedirector without any ConditionParts, so the ConditionSet error
            // names the action type.
            AssertRuleError(Check(Rule(1, 2, true, false, Redirect), Rule(2, 0, false, true, Print), Rule(3, 0, false, true, Print)),
                string.Format(Resources.String_ChkRule_ConditionSet, "RuleRedirector"));
            // Appends a Print action after the redirector in the same Actions list.
            string redirectAndPrint = Redirect.Replace("</Action></Actions>", "</Action><Action type=\"Print\"><Option>PrintOption.xml</Option></Action></Actions>");
            // The condition is now present, so the error moves on to the redirector not being the
            // only action of its rule.
            AssertRuleError(Check(Rule(1, 2, true, false, EcoCheck + redirectAndPrint), Rule(2, 0, false, true, Print), Rule(3, 0, false, true, Print)),
                string.Format(Resources.String_ChkRule_ActionOnlySet, "RuleRedirector"));
        }

        [Fact]
        public void AnActionWithoutTypeIsARuleError()
        {
            // Removing the type attribute leaves an Action with only an Option; the error names
            // the missing value as Action/type.
            AssertRuleError(Check(Rule(1, 2, true, false, Print.Replace(" type=\"Print\"", "")), Rule(2, 0, false, true, Print)),
                string.Format(Resources.String_ChkRule_ValueNothing, "Action/type"));
        }

        [Fact]
        public void AMissingOptionFileIsNamed()
        {
            // Missing.xml is not in the rule folder, so the code is FileNotFound rather than
            // InvaliedRuleFile, and the message names the file.
            var ex = Check(Rule(1, 2, true, false, Print.Replace("PrintOption.xml", "Missing.xml")), Rule(2, 0, false, true, Print));
            Assert.Equal(RuleFileExceptionCode.FileNotFound, ex.code);
            Assert.Contains("Missing.xml", ex.Message);
        }
    }
}

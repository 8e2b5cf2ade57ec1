/*
 * Drives FlowManager.AddJob against a malformed and then a deleted rule file. It also runs a
 * RuleRedirectorParts action through Initialize, Execute and Close for each condition result.
 */
using System;
using System.IO;
using Ralvirix.ClientPortal.RuleRedirectorParts;
using Ralvirix.ClientPortal.Workflow;
using Ralvirix.ClientPortal.Workflow.PartsCreator;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The flow engine as the input plug-in and FlowController call it.
    /// </summary>
    public class WorkflowTests
    {
        [Fact]
        public void AddJobWithABrokenRuleFileRaisesRuleFileException()
        {
            string folder = TestEnvironment.NewFolder();
            string ruleFile = Path.Combine(folder, "RuleFile.xml");
            // An unclosed RuleSet element, so reading the file fails and AddJob reports
            // InvaliedRuleFile.
            File.WriteAllText(ruleFile, "<Rules><RuleSet>");
            Ralvirix.ClientPortal.RuleBasedApp.Program.SetAppSetting("RuleFileName", ruleFile);
            var flowManager = new FlowManager();

            var broken = Assert.Throws<RuleFileException>(() => flowManager.AddJob("job1", Path.Combine(folder, "job1.xps"), "Document"));
            Assert.Equal(RuleFileExceptionCode.InvaliedRuleFile, broken.code);

            File.Delete(ruleFile);
            var missing = Assert.Throws<RuleFileException>(() => flowManager.AddJob("job2", Path.Combine(folder, "job2.xps"), "Document"));
            Assert.Equal(RuleFileExceptionCode.FileNotFound, missing.code);
            // After both failures, the manager reports no job in progress.
            Assert.False(flowManager.IsProcessing());
        }

        [Theory]
        [InlineData("TRUE", 2)]
        [InlineData("FALSE", 3)]
        [InlineData("OTHER", 9)]
        public void RuleRedirectorChoosesTheNextRuleByTheConditionResult(string result, int nextId)
        {
            IActionPart action = new RuleRedirectorParts();
            action.OptionFilePath = Path.Combine(TestEnvironment.ExampleFolder, "RuleRedirectorOption.xml");
            // The OTHER case shows that 9 is kept when the result is neither TRUE nor FALSE; the
            // example option file sends TRUE to 2 and FALSE to 3.
            action.NextId = 9;

            Assert.True(action.Initialize());
            action.Result = result;
            action.Execute();
            action.Close();

            Assert.Equal(nextId, action.NextId);
            // In none of the three cases does the redirector end the flow.
            Assert.False(action.IsEnd);
        }
    }
}

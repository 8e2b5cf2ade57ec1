/*
 * Tests that the rule-flow parts creator builds an EcoCheck condition and a Print action from a
 * rule file that names them by type and reads each one's option file, and that the print feature
 * tickets write settings into a blank ticket and read them back. The first test copies the example
 * option files into a new folder and writes a three-rule file that points at them. It then sets
 * the rule-file and user-data app settings, builds the rule sets from the binary folder, and
 * inspects the parts through reflection. The second test sends staple, hole punch, duplex
 * direction and scaling settings through each ticket's XML stream and back.
 */
using System.IO;
using System.Reflection;
using System.Text;
using Ralvirix.ClientPortal.Workflow;
using Ralvirix.ClientPortal.Workflow.PartsCreator;
using Ralvirix.Pslib.Ptpc.RalvirixFeature;
using Xunit;
using Settings = Ralvirix.ClientPortal.RuleBasedApp.Program;

namespace Program.Tests
{
    /// <summary>
    /// What the EcoCheck condition and the Print action rest on that runs without WPF: their loading and preparation
    /// (judging and printing read tickets through System.Printing).
    /// </summary>
    public class PrintAndEcoCheckPartsTests
    {
        [Fact]
        public void TheFlowLoadsEcoCheckAndPrintByTypeAndPreparesThemFromTheirOptions()
        {
            string ruleFolder = TestEnvironment.NewFolder();
            foreach (string option in new[] { "EcoCheckOption.xml", "RuleRedirectorOption.xml", "PrintOption.xml" })
            {
                // The options are copied rather than used in place, so deleting PrintOption.xml at
                // the end leaves the example folder's copy alone.
                File.Copy(Path.Combine(TestEnvironment.ExampleFolder, option), Path.Combine(ruleFolder, option));
            }
            string print = "<ActionParts><Actions><Action type=\"Print\"><Option>PrintOption.xml</Option></Action></Actions></ActionParts>";
            string ruleFile = Path.Combine(ruleFolder, "RuleFile.xml");
            // Rule 1 is the start rule, with the EcoCheck condition and a RuleRedirector action;
            // rules 2 and 3 each end the flow with the same Print action, so ruleSets[1] below is
            // rule 2.
            File.WriteAllText(ruleFile, "<Rules><Input type=\"DrvInput\"/><RuleSet>"
                + "<Rule id=\"1\" next=\"2\" start=\"true\" end=\"false\"><ConditionParts relation=\"AND\"><Conditions><Condition type=\"EcoCheck\"><Option>EcoCheckOption.xml</Option></Condition></Conditions></ConditionParts>"
                + "<ActionParts><Actions><Action type=\"RuleRedirector\"><Option>RuleRedirectorOption.xml</Option></Action></Actions></ActionParts></Rule>"
                + "<Rule id=\"2\" next=\"0\" start=\"false\" end=\"true\">" + print + "</Rule>"
                + "<Rule id=\"3\" next=\"0\" start=\"false\" end=\"true\">" + print + "</Rule></RuleSet></Rules>");
            Settings.SetAppSetting("RuleFileName", ruleFile);
            string userFolder = TestEnvironment.NewFolder();
            Settings.SetAppSetting("UserDataPath", userFolder);
            // A bindjob folder holding a file must be gone once the Print action is prepared, as
            // the assertion after the Print checks expects.
            Directory.CreateDirectory(Path.Combine(userFolder, "bindjob"));
            File.WriteAllText(Path.Combine(userFolder, "bindjob", "left.xps"), "");

            // As FlowManager's constructor prepares the parts, from the program's folder.
            string currentDirectory = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(TestEnvironment.BinFolder);
            var creator = new FlowPartsCreator();
            creator.Initalize = true;
            var ruleSets = creator.CreateRuleSetList(new JobEventHandle());
            // Restored right after building, so the assertions and later tests resolve relative
            // paths from the directory they started in.
            Directory.SetCurrentDirectory(currentDirectory);

            IConditionPart ecoCheck = ruleSets[0].ConditionParts.Conditions[0];
            // Parts are checked by full type name and read by reflection rather than through typed
            // casts.
            Assert.Equal("Ralvirix.ClientPortal.EcoCheckParts.EcoCheckParts", ecoCheck.GetType().FullName);
            // EcoCheck's Option property is non-public, hence the NonPublic and Instance flags;
            // the Print action's Option is read as a public property.
            object ecoOption = ecoCheck.GetType().GetProperty("Option", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ecoCheck);
            // The expected values come from the example EcoCheckOption.xml: duplex is checked,
            // N-up is not.
            Assert.Equal(true, ecoOption.GetType().GetProperty("CheckDuplex").GetValue(ecoOption));
            Assert.Equal(false, ecoOption.GetType().GetProperty("CheckNUp").GetValue(ecoOption));

            IActionPart printAction = ruleSets[1].ActionParts.Actions[0];
            Assert.Equal("Ralvirix.ClientPortal.PrintParts.PrintParts", printAction.GetType().FullName);
            object printOption = printAction.GetType().GetProperty("Option").GetValue(printAction);
            // PrinterName and OutputPrintLog must match the copied example PrintOption.xml.
            Assert.Equal("Printer", printOption.GetType().GetProperty("PrinterName").GetValue(printOption));
            Assert.Equal(true, printOption.GetType().GetProperty("OutputPrintLog").GetValue(printOption));
            // Prepare clears the bind-job files a previous run left behind.
            Assert.False(Directory.Exists(Path.Combine(userFolder, "bindjob")));

            // Before each job FlowController initializes the action again; a vanished option file stops the rule.
            Assert.True(printAction.Initialize());
            File.Delete(Path.Combine(ruleFolder, "PrintOption.xml"));
            // The Print action's option name is resolved next to the rule file, so deleting it
            // there makes Initialize report false.
            Assert.False(printAction.Initialize());
        }

        [Fact]
        public void AFeatureTheTicketLacksIsAddedAndReadBack()
        {
            // The Print action's ticket carries the dialog's settings; a printer's ticket may lack the feature.
            MemoryStream empty = new MemoryStream(Encoding.UTF8.GetBytes(RalvirixFeaturePrintTicket.EMPTY_PRINTTICKET_STRING));
            // Each ticket starts from the empty ticket, and a new ticket built from GetXmlStream
            // must give the same option back, showing the setting went into the XML and not only
            // into the object.
            JobStapleAllDocumentsTicket staple = new JobStapleAllDocumentsTicket(empty) { Option = JobStapleAllDocuments.StapleTopLeft };
            Assert.Equal(JobStapleAllDocuments.StapleTopLeft, new JobStapleAllDocumentsTicket(staple.GetXmlStream()).Option);
            JobHolePunchTicket holePunch = new JobHolePunchTicket(empty) { Option = JobHolePunch.Left2 };
            Assert.Equal(JobHolePunch.Left2, new JobHolePunchTicket(holePunch.GetXmlStream()).Option);
            JobDuplexAllDocumentsDirectionTicket duplex = new JobDuplexAllDocumentsDirectionTicket(empty) { Option = JobDuplexAllDocumentsDirection.LongEdgeLeftOrTop };
            Assert.Equal(JobDuplexAllDocumentsDirection.LongEdgeLeftOrTop, new JobDuplexAllDocumentsDirectionTicket(duplex.GetXmlStream()).Option);
            // Custom scaling carries its own width and height, 50 and 70, which must survive the
            // round trip with the mode.
            PageScalingTicket scaling = new PageScalingTicket(empty) { PageScalingSet = new PageScalingSettings { Scaling = PageScaling.Custom, ScaleWidth = 50, ScaleHeight = 70 } };
            PageScalingSettings scalingBack = new PageScalingTicket(scaling.GetXmlStream()).PageScalingSet;
            // The three values are put into int? arrays so one assertion checks Custom, 50 and 70
            // together.
            Assert.Equal(new int?[] { (int)PageScaling.Custom, 50, 70 }, new int?[] { (int?)scalingBack.Scaling, scalingBack.ScaleWidth, scalingBack.ScaleHeight });
        }
    }
}

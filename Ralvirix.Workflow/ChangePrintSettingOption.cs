/*
 * Holds four print setting values, each kept as a string, plus a message box option whose Show
 * flag XmlSerializer writes as a "show" attribute rather than an element.
 */
using System.Xml.Serialization;

namespace Ralvirix.ClientPortal.Workflow
{
    public class ChangePrintSettingOption
    {
        public PrintSettings PrintSettings { get; set; }
        public MessageBoxOpt MessageBox { get; set; }
    }

    public class PrintSettings
    {
        public string PagesPerSheet { get; set; }
        public string Duplexing { get; set; }
        public string OutputColor { get; set; }
        public string CopyCount { get; set; }
    }

    public class MessageBoxOpt
    {
        [XmlAttribute("show")]
        public bool Show { get; set; }
    }
}

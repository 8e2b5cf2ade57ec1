/*
 * Holds a list of Function entries. Under XmlSerializer, each entry's index, isDefault and ruleId
 * are written as XML attributes, and text becomes the element's content.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ralvirix.ClientPortal.Workflow
{
    public class SLNXFunctionSelectionOption
    {
        public List<Function> Functions { get; set; }
    }

    public class Function
    {
        [XmlAttribute]
        public int index { get; set; }
        [XmlAttribute]
        public bool isDefault { get; set; }
        [XmlAttribute]
        public int ruleId { get; set; }
        [XmlText]
        public string text { get; set; }
    }
}

using System;
using System.IO;
using System.Printing;
using System.Xml;
using Ralvirix.Pslib.Util;

namespace Ralvirix.Pslib.Ptpc.RalvirixFeature {
  /// <summary>
  /// the XML from PageOutputColor Tag is parsed to PageOutputColorSetting's parameter.
  /// </summary>
  internal class PageOutputColorTicket : RalvirixFeaturePrintTicket {

    private static string KEYWORD = "PageOutputColor";

    /// <summary>
    /// Option set by user.
    /// </summary>
    public OutputColor? Option {
      set;
      get;
    }

    /// <summary>
    /// Constructor that passing ticket's stream.
    /// </summary>
    /// <param name="pt_stream"></param>
    public PageOutputColorTicket(Stream pt_stream)
      : base(pt_stream) {

      // FEATURE_PATH has to be set before SetPageOutputColor runs, since its XPath is built from
      // it.
      FEATURE_PATH = CreateFeaturePath(nm.psk_prefix, KEYWORD);

      CreateFeatureNode();

      SetPageOutputColor();
    }

    /// <summary>
    /// parsing XML
    /// </summary>
    private void SetPageOutputColor() {

      // Reset first, so a ticket with no option element leaves Option null and IsChanged false.
      Option = null;
      // To read the values from the XMLDocument for each node, local variables are 
      // used to store the node values found in the XML document.
      XmlNode optionNode = _xmlDocPT.DocumentElement.SelectSingleNode(
          FEATURE_PATH + "/" + OPTION_TAG,
          nm.namespace_manager);

      if (optionNode != null) {
        // Set the value to the property.
        String name = ((XmlElement)optionNode).GetAttribute(NAME_ATTR);
        // The full name attribute, prefix included, is passed on, and GetEnumValue does the
        // mapping.
        Option = (OutputColor?)GetEnumValue(
            typeof(OutputColor), name);
      }
    }

    /// <summary>
    /// When passing XML document, update XML from PageOutputColorSetting's value.
    /// When not passing XML document , compose new XML element from PageOutputColorSettting's value.
    /// </summary>
    protected override void UpdateXmlDocument() {

      // Set values in the DOM.
      if (_xmlDocPT != null) {

        // There is already a corresponding option element in the DOM for this feature element.
        // Set the name and values of the feature option element to match the property in this class.
        XmlNode pageOutputColorNode = _xmlDocPT.DocumentElement.SelectSingleNode(
            FEATURE_PATH + "/" + OPTION_TAG,
            nm.namespace_manager);

        // Only an existing option element is rewritten; nothing is created here when it is
        // missing. The psk prefix is used for every color value, and a null Option formats as
        // empty.
        if (pageOutputColorNode != null && pageOutputColorNode is XmlElement) {
          // Set name attr 
          //   Add a new attribute also if the attribute is not present.
          ((XmlElement)pageOutputColorNode).SetAttribute(NAME_ATTR, String.Format(NAME_VALUE_FORMAT, nm.psk_prefix, Option));
        }
      }
      else {

        // If non-specified , do nothing and return
        if (!IsChanged()) {
          return;
        }
        // Create a new feature element PageOutputColor
        XmlElement child = _xmlDocPT.CreateElement(
            FEATURE_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
        child.SetAttribute(NAME_ATTR, String.Format(NAME_VALUE_FORMAT, nm.psk_prefix, KEYWORD));

        // Create an option element with the specified option value
        XmlElement option = _xmlDocPT.CreateElement(
            OPTION_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
        option.SetAttribute(NAME_ATTR, String.Format(NAME_VALUE_FORMAT, nm.psk_prefix, Option));
        child.AppendChild(option);

        _xmlDocPT.DocumentElement.AppendChild(child);
      }
    }

    /// <summary>
    /// True only when Option holds a value.
    /// </summary>
    private bool IsChanged() {
      if (Option != null) {
        return true;
      }
      else {
        return false;
      }
    }
  }
}

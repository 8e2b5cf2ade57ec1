using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Printing;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Ralvirix.Pslib.Util;

namespace Ralvirix.Pslib.Ptpc.RalvirixFeature {
  /// <summary>
  /// the XML from PageMediaType Tag is parsed to PageMediaTypeSetting's parameter.
  /// </summary>
  internal class PageMediaTypeTicket : RalvirixFeaturePrintTicket {
    private static string KEYWORD = "PageMediaType";

    /// <summary>
    /// Option set by user.
    /// </summary>
    public PageMediaType? Option {
      set;
      get;
    }

    /// <summary>
    /// Constructor that passing ticket's stream.
    /// </summary>
    /// <param name="pt_stream"></param>
    public PageMediaTypeTicket(Stream pt_stream)
      : base(pt_stream) {

      // FEATURE_PATH has to be set before anything reads the ticket, because the option lookup in
      // SetPageMediaType builds its XPath from it.
      FEATURE_PATH = CreateFeaturePath(nm.psk_prefix, KEYWORD);

      CreateFeatureNode();

      SetPageMediaType();
    }

    /// <summary>
    /// parsing XML
    /// </summary>
    private void SetPageMediaType() {

      // Reset first, so a ticket with no option element leaves Option null and IsChanged reports
      // false.
      Option = null;
      // To read the values from the XMLDocument for each node, local variables are 
      // used to store the node values found in the XML document.
      XmlNode optionNode = _xmlDocPT.DocumentElement.SelectSingleNode(
          FEATURE_PATH + "/" + OPTION_TAG,
          nm.namespace_manager);

      if (optionNode != null) {
        // Set the value to the property.
        string mediaTypeName = ((XmlElement)optionNode).GetAttribute(NAME_ATTR);
        // The whole name attribute, prefix included, goes to GetEnumValue, which maps it to the
        // enum.
        Option = (PageMediaType?)GetEnumValue(typeof(PageMediaType), mediaTypeName);
      }
    }


    /// <summary>
    /// When passing XML document, update XML from PageMediaTypeSetting's value.
    /// When not passing XML document , compose new XML element from PageMediaTypeSettting's value.
    /// </summary>
    protected override void UpdateXmlDocument() {

      // Set values in the DOM.
      if (_xmlDocPT != null) {

        // There is already a corresponding option element in the DOM for this feature element.
        // Set the name and values of the feature option element to match the property in this class.
        XmlNode pageMediaTypNode = _xmlDocPT.DocumentElement.SelectSingleNode(
            FEATURE_PATH + "/" + OPTION_TAG,
            nm.namespace_manager);

        // Only an existing option element is updated; if none is found, nothing is added here. A
        // null Option is formatted as an empty string after the prefix.
        if (pageMediaTypNode != null && pageMediaTypNode is XmlElement) {
          // Set name attr 
          //   Add a new attribute also if the attribute is not present.
          ((XmlElement)pageMediaTypNode).SetAttribute(NAME_ATTR, String.Format(NAME_VALUE_FORMAT, PrefixOfPageMediaType, Option));
        }
      }
      else {

        // If non-specified , do nothing and return
        if (!IsChanged()) {
          return;
        }
        // Create a new feature element PageMediaType
        XmlElement child = _xmlDocPT.CreateElement(
            FEATURE_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
        child.SetAttribute(NAME_ATTR, String.Format(NAME_VALUE_FORMAT, nm.psk_prefix, KEYWORD));

        // Create an option element with the specified medoa type value
        XmlElement option = _xmlDocPT.CreateElement(
            OPTION_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
        option.SetAttribute(NAME_ATTR, String.Format(NAME_VALUE_FORMAT, PrefixOfPageMediaType, Option));
        child.AppendChild(option);

        _xmlDocPT.DocumentElement.AppendChild(child);
      }
    }

    private bool IsChanged() {
      if (Option != null) {
        return true;
      }
      else {
        return false;
      }
    }

    /// <summary>
    /// The nine listed types take nm.ralvirix_prefix. Every other value, and a null Option, falls
    /// to default and takes nm.psk_prefix.
    /// </summary>
    private String PrefixOfPageMediaType {
      get {
        switch (Option) {
          case PageMediaType.Plain:
          case PageMediaType.Transparency:
          case PageMediaType.Label:
          case PageMediaType.Bond:
          case PageMediaType.CardStock:
          case PageMediaType.TabStockPreCut:
          case PageMediaType.PhotographicGlossy:
          case PageMediaType.EnvelopePlain:
          case PageMediaType.AutoSelect:
            // Breaking out of the switch reaches the ralvirix prefix return below.
            break;
          default:
            return nm.psk_prefix;
        }
        return nm.ralvirix_prefix;
      }
    }
  }

  internal class PageMediaTypeCapability : RalvirixFeaturePrintCapabilities {

    // Define a default feature path 
    private static String KEYWORD = "PageMediaType";

    // Holds capability options for this feature
    private List<PageMediaType> _capabilities = new List<PageMediaType>();

    internal PageMediaTypeCapability(Stream pc_stream)
      : base(pc_stream) {

      FEATURE_PATH = CreateFeaturePath(nm.psk_prefix, KEYWORD);
      // Get list of option elements for feature
      XmlNodeList optionNodes = GetOptionNodes(_xmlDocument_pc);
      // Null means the XPath query threw, and the capability list stays empty.
      if (optionNodes == null) {
        return;
      }

      // The query ends at the name attribute, so each node's Value is the option name itself.
      foreach (XmlNode optionNode in optionNodes) {
        // Parses a option node value to corresponding .NET type.
        PageMediaType? option_name = (PageMediaType?)GetValueFromOptionNode(
            typeof(PageMediaType), optionNode.Value);
        // Unrecognised names are logged and skipped. Duplicates are kept as they appear.
        if (option_name == null) {
          Logger.Error(String.Format("PageMediaType{0} is not supported.", optionNode.Value));
          continue;
        }
        // Add an option.
        _capabilities.Add((PageMediaType)option_name);
      }
    }

    /// <summary>
    /// Only XPathException is caught and turned into a null result; any other exception reaches the
    /// caller.
    /// </summary>
    private XmlNodeList GetOptionNodes(XmlDocument xmldoc_pc) {
      XmlNodeList optionNodes = null;
      // Get option list from this feature.
      try {
        StringBuilder node_path = new StringBuilder();
        node_path.Append(FEATURE_PATH);
        node_path.Append("/");
        node_path.Append(OPTION_TAG);
        node_path.Append("/");
        node_path.Append(NAME_ATTR);

        optionNodes = xmldoc_pc.DocumentElement.SelectNodes(
            node_path.ToString(),
            nm.namespace_manager);
      }
      catch (XPathException e) {
        Logger.Debug(e.Message);
      }
      return optionNodes;
    }

    /// <summary>
    /// Readonly option list.
    /// </summary>
    internal ReadOnlyCollection<PageMediaType> Capabilities {
      get {
        // Each call wraps the same list in a new read-only view, so callers see later additions
        // but cannot modify it.
        return new ReadOnlyCollection<PageMediaType>(_capabilities);
      }
    }
  }
}

/*
 * Reads and writes the PageMediaSize feature of a print ticket, and lists the PageMediaSize
 * options offered in a print capabilities document. The ticket class finds the feature's option
 * element under FEATURE_PATH and turns its name attribute into a PageMediaSizeName. It reads
 * height and width from the option's scored property values into Option. UpdateXmlDocument later
 * writes Option back, either by editing the existing option element or by building a new feature
 * element. The capability class selects every option name, converts each to the enum, reads its
 * height and width, and keeps one PageMediaSizeSettings per recognized option, exposed through a
 * read-only view.
 */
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
  /// the XML from PageMediaSize Tag is parsed to PageMediaSizeSetting's parameter.
  /// (ex. MediaSizeNameA3.MediaSizeWidth 297000 MediaSizeHeight 420000)
  /// </summary>
  internal class PageMediaSizeTicket : RalvirixFeaturePrintTicket {

    /// <summary>
    /// Local feature name; it is joined with the psk prefix to form FEATURE_PATH and is also used
    /// as the name of a newly created Feature element.
    /// </summary>
    private static string KEYWORD = "PageMediaSize";
    /// <summary>
    /// Local scored-property names for the dimensions; the parser always looks them up with the psk
    /// prefix, while the new-feature branch of UpdateXmlDocument writes them with the ralvirix
    /// prefix.
    /// </summary>
    private static string PAGE_MEDIA_WIDTH = "MediaSizeWidth";
    private static string PAGE_MEDIA_HEIGHT = "MediaSizeHeight";

    /// <summary>
    /// Option set by user.
    /// </summary>
    public PageMediaSizeSettings Option {
      // Stays null when the ticket has no option element for this feature; UpdateXmlDocument
      // writes nothing unless Option and all three of its members are non-null.
      set;
      get;
    }

    /// <summary>
    /// Constructor that passing ticket's stream.
    /// </summary>
    /// <param name="pt_stream"></param>
    public PageMediaSizeTicket(Stream pt_stream)
      : base(pt_stream) {

      // FEATURE_PATH must be assigned before parsing, because SetPageMediaSize builds every XPath
      // from it.
      FEATURE_PATH = CreateFeaturePath(nm.psk_prefix, KEYWORD);

      CreateFeatureNode();

      // Parsing runs in the constructor, so Option reflects the incoming ticket as soon as the
      // object exists.
      SetPageMediaSize();
    }

    /// <summary>
    /// parsing XML
    /// </summary>
    private void SetPageMediaSize() {

      // These locals stay null when a node, attribute or text is missing, and CheckParameters
      // later rejects those nulls.
      string name;
      PageMediaSizeName? name_ = null;
      double? width = null;
      double? height = null;

      // Only the first option element under the feature is read; any further options are ignored.
      XmlNode optionNode = _xmlDocPT.DocumentElement.SelectSingleNode(FEATURE_PATH + "/" + OPTION_TAG, nm.namespace_manager);

      if (optionNode != null) {

        // GetAttribute returns an empty string for a missing attribute, which skips the enum
        // lookup and both dimension reads.
        name = ((XmlElement)optionNode).GetAttribute(NAME_ATTR);
        if (!String.IsNullOrEmpty(name)) {
          // The raw attribute string is still used below to locate the dimension values, even if
          // this lookup gives no enum value.
          name_ = (PageMediaSizeName?)GetEnumValue(typeof(PageMediaSizeName), name);

          //height
          StringBuilder heightNodePath = new StringBuilder();
          // Builds FEATURE_PATH/Option, filtered by the raw option name, then ScoredProperty
          // filtered by the psk-prefixed height name, then Value.
          heightNodePath.Append(FEATURE_PATH);
          heightNodePath.Append("/");
          heightNodePath.Append(OPTION_TAG);
          heightNodePath.AppendFormat(NAME_ATTR_FORMAT2, name);
          heightNodePath.Append("/");
          heightNodePath.Append(SCORED_PROPERTY_TAG);
          heightNodePath.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, PAGE_MEDIA_HEIGHT);
          heightNodePath.Append("/");
          heightNodePath.Append(VALUE_TAG);
          XmlNode heightNode = _xmlDocPT.DocumentElement.SelectSingleNode(heightNodePath.ToString(), nm.namespace_manager);
          if (heightNode != null) {
            string h = heightNode.InnerText;
            if (!string.IsNullOrEmpty(h)) {
              // double.Parse uses the current culture and throws on non-numeric text; only null or
              // empty text is skipped. For example, text 420000 gives 420000.0.
              height = double.Parse(h);
            }
          }

          //width
          StringBuilder widthNodePath = new StringBuilder();
          // Width is located the same way as height, differing only in the scored-property name.
          widthNodePath.Append(FEATURE_PATH);
          widthNodePath.Append("/");
          widthNodePath.Append(OPTION_TAG);
          widthNodePath.AppendFormat(NAME_ATTR_FORMAT2, name);
          widthNodePath.Append("/");
          widthNodePath.Append(SCORED_PROPERTY_TAG);
          widthNodePath.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, PAGE_MEDIA_WIDTH);
          widthNodePath.Append("/");
          widthNodePath.Append(VALUE_TAG);
          XmlNode widthNode = _xmlDocPT.DocumentElement.SelectSingleNode(widthNodePath.ToString(), nm.namespace_manager);
          if (widthNode != null) {
            string w = widthNode.InnerText;
            if (!string.IsNullOrEmpty(w)) {
              width = double.Parse(w);
            }
          }
        }
        // Option is created even when the name attribute was empty, so it can be non-null with
        // all-null members; CheckParameters handles that case.
        Option = new PageMediaSizeSettings(name_, width, height);
      }
    }

    /// <summary>
    /// Returns true only for CustomMediaSize; a null argument already fails the equality test, so
    /// the null check does not change the result.
    /// </summary>
    private bool IsCustomSize(PageMediaSizeName? pageMediaSizeName) {
      if (pageMediaSizeName == PageMediaSizeName.CustomMediaSize && pageMediaSizeName != null) {
        return true;
      }
      else {
        return false;
      }
    }

    /// <summary>
    /// When passing XML document, update XML from PageMediaSizeSetting's value.
    /// When not passing XML document , compose new XML element from PageMediaSizeSettting's value.
    /// </summary>
    protected override void UpdateXmlDocument() {

      // Stops before any DOM change when Option or any of its name, height or width is missing, so
      // a partial setting is never written.
      if (!this.CheckParameters()) {
        return;
      }

      // Set values in the DOM.
      if (_xmlDocPT != null) {

        // There is already a corresponding option element in the DOM for this feature element.
        // Set the name and values of the feature option element to match the property in this class.
        XmlNode pageMediaSizeNode = _xmlDocPT.DocumentElement.SelectSingleNode(
            FEATURE_PATH + "/" + OPTION_TAG,
            nm.namespace_manager);

        // In this branch nothing is written when the ticket has no option element; no feature
        // element is created here.
        if (pageMediaSizeNode != null && pageMediaSizeNode is XmlElement) {

          // NVP MediaSizeName:A3
          string pageMediaSizeName = String.Format(
              NAME_VALUE_FORMAT, GetNamespacePrefix(Option.PageMediaSizeName), Option.PageMediaSizeName);

          // Set name attr 
          //   Add a new attribute also if the attribute is not present.
          ((XmlElement)pageMediaSizeNode).SetAttribute(NAME_ATTR, pageMediaSizeName);

          //for MediaSizeHeight(value only)
          StringBuilder heightPath = new StringBuilder();
          // The path filters on pageMediaSizeName, which was just written to the option's name
          // attribute, so it matches the option element being edited.
          heightPath.Append(FEATURE_PATH);
          heightPath.Append("/");
          heightPath.Append(OPTION_TAG);
          heightPath.AppendFormat(NAME_ATTR_FORMAT2, pageMediaSizeName);
          heightPath.Append("/");
          heightPath.Append(SCORED_PROPERTY_TAG);
          heightPath.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, PAGE_MEDIA_HEIGHT);
          heightPath.Append("/");
          heightPath.Append(VALUE_TAG);
          XmlNode heightNode = _xmlDocPT.DocumentElement.SelectSingleNode(
             heightPath.ToString(),
            nm.namespace_manager);

          // When no height value exists, a new ScoredProperty with an integer-typed Value is
          // appended to the option element. Option.Height is a double, so 420000.0 is written as
          // "420000".
          if (heightNode != null) {
            // Update the feature value.
            heightNode.InnerText = Option.Height.ToString();
          } else {
            // Add the feature attribute if not present.
            XmlElement scoredProperty = _xmlDocPT.CreateElement(
            SCORED_PROPERTY_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
            // The psk prefix here matches the name the parser searches for, so a later read finds
            // this property.
            scoredProperty.SetAttribute(NAME_ATTR, String.Format(NAME_VALUE_FORMAT, nm.psk_prefix, PAGE_MEDIA_HEIGHT));
            XmlElement Value = _xmlDocPT.CreateElement(
              VALUE_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
            Value.SetAttribute(TYPE_ATTR,
            "http://www.w3.org/2001/XMLSchema-instance", XSD_INTEGER_VALUE);
            Value.InnerText = Option.Height.ToString();
            scoredProperty.AppendChild(Value);
            pageMediaSizeNode.AppendChild(scoredProperty);
          }

          StringBuilder widthPath = new StringBuilder();
          widthPath.Append(FEATURE_PATH);
          widthPath.Append("/");
          widthPath.Append(OPTION_TAG);
          widthPath.AppendFormat(NAME_ATTR_FORMAT2, pageMediaSizeName);
          widthPath.Append("/");
          widthPath.Append(SCORED_PROPERTY_TAG);
          widthPath.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, PAGE_MEDIA_WIDTH);
          widthPath.Append("/");
          widthPath.Append(VALUE_TAG);
          XmlNode widthNode = _xmlDocPT.DocumentElement.SelectSingleNode(
             widthPath.ToString(),
            nm.namespace_manager);

          // Width follows the same update-or-append rule as height.
          if (widthNode != null) {
            // Update the feature value.
            widthNode.InnerText = Option.Width.ToString();
          } else {
            // Add the feature attribute if not present.
            XmlElement scoredProperty = _xmlDocPT.CreateElement(
            SCORED_PROPERTY_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
            // Uses the psk prefix, matching the width lookup in SetPageMediaSize.
            scoredProperty.SetAttribute(NAME_ATTR, String.Format(NAME_VALUE_FORMAT, nm.psk_prefix, PAGE_MEDIA_WIDTH));
            XmlElement Value = _xmlDocPT.CreateElement(
              VALUE_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
            Value.SetAttribute(TYPE_ATTR,
            "http://www.w3.org/2001/XMLSchema-instance", XSD_INTEGER_VALUE);
            Value.InnerText = Option.Width.ToString();
            scoredProperty.AppendChild(Value);
            pageMediaSizeNode.AppendChild(scoredProperty);
          }
        }
      }
      else {
        // If non-specified , do nothing and return
        if (!this.IsChanged()) {
          return;
        }
        // Create a new feature element PageMediaSize
        XmlElement child = _xmlDocPT.CreateElement(
            FEATURE_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
        // Only the feature name uses the psk prefix in this branch; the option and scored-property
        // names below always take the ralvirix prefix, whatever the size. The existing-document
        // branch instead picks the option prefix through GetNamespacePrefix.
        child.SetAttribute(NAME_ATTR, String.Format(NAME_VALUE_FORMAT, nm.psk_prefix, KEYWORD));

        // Create an option element with the specified option name
        XmlElement option = _xmlDocPT.CreateElement(
            OPTION_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");

        //NVP name value pair
        //ex:MediaSizeNameA3
        String nvp_name = String.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, Option.PageMediaSizeName);
        // The option name combines the ralvirix prefix with the enum's name, as the inline example
        // shows.
        option.SetAttribute(NAME_ATTR, nvp_name);

        // Create a scored property element and set height name and width name
        XmlElement scoredProperty_height = _xmlDocPT.CreateElement(
            SCORED_PROPERTY_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
        // Height is written before width, so the new option element holds height first.
        scoredProperty_height.SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, PAGE_MEDIA_HEIGHT));

        // Create the corresponding value element and set the type and value.
        XmlElement value_height = _xmlDocPT.CreateElement(
            VALUE_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
        value_height.SetAttribute(TYPE_ATTR,
            "http://www.w3.org/2001/XMLSchema-instance", XSD_INTEGER_VALUE);
        // Formats the double with the current culture, as in the update branch.
        value_height.InnerText = Option.Height.ToString();

        // Attach the value node to the scored property node.
        scoredProperty_height.AppendChild(value_height);

        // Attach the scored property node to the option node.
        option.AppendChild(scoredProperty_height);

        XmlElement scoredProperty_width = _xmlDocPT.CreateElement(
            SCORED_PROPERTY_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
        scoredProperty_width.SetAttribute(NAME_ATTR, string.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, PAGE_MEDIA_WIDTH));

        XmlElement value_width = _xmlDocPT.CreateElement(
            VALUE_TAG, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");
        value_width.SetAttribute(TYPE_ATTR,
            "http://www.w3.org/2001/XMLSchema-instance", XSD_INTEGER_VALUE);
        value_width.InnerText = Option.Width.ToString();

        scoredProperty_width.AppendChild(value_width);

        option.AppendChild(scoredProperty_width);

        child.AppendChild(option);

        // The new feature becomes the last child of the document's root element.
        _xmlDocPT.DocumentElement.AppendChild(child);
      }
    }

    /// <summary>
    /// Checks Option, then name, height and width in that order. Only the first missing item is
    /// logged, at debug level, before false is returned.
    /// </summary>
    private bool CheckParameters() {
      if (Option == null) {
        Logger.Debug("PageMediaSize is not set. PageMediaSizeName is null");
        return false;
      }
      if (Option.PageMediaSizeName == null) {
        Logger.Debug("PageMediaSizeName is not set. ");
        return false;
      }
      if (Option.Height == null)
      {
        Logger.Debug("PageMediaHeight is not set. ");
        return false;
      }
      if (Option.Width == null) {
        Logger.Debug("PageMediaWidth is not set.");
        return false;
      }
      return true;
    }

    /// <summary>
    /// True whenever Option is non-null, even if its members are null.
    /// </summary>
    private bool IsChanged() {
      if (Option != null) {
        return true;
      }
      else {
        return false;
      }
    }

    /// <summary>
    /// The sizes listed below break out of the switch and get the ralvirix prefix from the final
    /// return. Every other value, including null, reaches default and gets the psk prefix. For
    /// example, ISOA3 gives the ralvirix prefix, and a size not in the list gives psk.
    /// </summary>
    private string GetNamespacePrefix(PageMediaSizeName? size) {
      switch (size) {
        case PageMediaSizeName.NorthAmerica11x17:
        case PageMediaSizeName.NorthAmericaLegal:
        case PageMediaSizeName.NorthAmericaLetter:
        case PageMediaSizeName.NorthAmericaStatement:
        case PageMediaSizeName.ISOA0:
        case PageMediaSizeName.ISOA1:
        case PageMediaSizeName.ISOA2:
        case PageMediaSizeName.ISOA3:
        case PageMediaSizeName.ISOA4:
        case PageMediaSizeName.ISOA5:
        case PageMediaSizeName.ISOA6:
        case PageMediaSizeName.JISB1:
        case PageMediaSizeName.JISB2:
        case PageMediaSizeName.JISB3:
        case PageMediaSizeName.JISB4:
        case PageMediaSizeName.JISB5:
        case PageMediaSizeName.JISB6:
        case PageMediaSizeName.ISOC6Envelope:
        case PageMediaSizeName.JapanChou3Envelope:
        case PageMediaSizeName.JapanChou4Envelope:
        case PageMediaSizeName.JapanYou4Envelope:
        case PageMediaSizeName.JapanKaku2Envelope:
        case PageMediaSizeName.NorthAmericaNumber10Envelope:
        case PageMediaSizeName.JapanHagakiPostcard:
        case PageMediaSizeName.JapanDoubleHagakiPostcardRotated:
        case PageMediaSizeName.NorthAmerica8x10:
        case PageMediaSizeName.NorthAmericaGermanStandardFanfold:
        case PageMediaSizeName.CustomMediaSize:
          // Falls through to the return after the switch.
          break;
        default:
          return nm.psk_prefix;
      }
      return nm.ralvirix_prefix;
    }
  }

  /// <summary>
  /// the XML from PageMediaSizeCapability Tag is parsed to PageMediaSizeCapabilitySetting's parameter.
  /// (ex. MediaSizeNameA3.MediaSizeWidth 297000 MediaSizeHeight 420000)
  /// </summary>
  internal class PageMediaSizeCapability : RalvirixFeaturePrintCapabilities {

    /// <summary>
    /// Same feature name as the ticket class; combined with the psk prefix for FEATURE_PATH.
    /// </summary>
    private static string KEYWORD = "PageMediaSize";

    // Holds capability options for this features with width and height
    private List<PageMediaSizeSettings> _capabilities = new List<PageMediaSizeSettings>();

    /// <summary>
    /// Constructor that passing capability's stream.
    /// </summary>
    /// <param name="pc_stream"></param>
    public PageMediaSizeCapability(Stream pc_stream) : base(pc_stream) {
      // Set before GetOptionNodes, which builds its query from FEATURE_PATH.
      FEATURE_PATH = CreateFeaturePath(nm.psk_prefix, KEYWORD);

      // Get list of option elements for feature
      XmlNodeList optionNodes = GetOptionNodes(_xmlDocument_pc);
      // Null only when the query raised an XPathException; a feature with no options yields an
      // empty list and no capabilities.
      if (optionNodes == null) {
        return;
      }

      // Each selected node's Value is taken as the option name and is reused unchanged in the
      // dimension paths below.
      foreach (XmlNode optionNode in optionNodes) {

        // Parses a option node value to corresponding .NET type.
        string node_name = optionNode.Value;

        // Names that give no enum value are logged and skipped, so the list holds only recognized
        // sizes.
        PageMediaSizeName? option_name = (PageMediaSizeName?)GetValueFromOptionNode(
            typeof(PageMediaSizeName), node_name);
        if (option_name == null) {
          Logger.Error(String.Format("PageMediaSize:{0} is not supported", node_name));
          continue;
        }
        //for height
        StringBuilder HeightNodePath = new StringBuilder();
        HeightNodePath.Append(FEATURE_PATH);
        HeightNodePath.Append("/");
        HeightNodePath.Append(OPTION_TAG);
        HeightNodePath.AppendFormat(NAME_ATTR_FORMAT2, node_name);
        HeightNodePath.Append("/");
        HeightNodePath.Append(SCORED_PROPERTY_TAG);
        HeightNodePath.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, "MediaSizeHeight");
        HeightNodePath.Append("/");
        HeightNodePath.Append(VALUE_TAG);
        XmlNode heightNode = _xmlDocument_pc.SelectSingleNode(HeightNodePath.ToString(), nm.namespace_manager);
        // Height defaults to 0 when no value node exists. Empty text is not skipped here, so
        // double.Parse throws on it.
        double height = 0;
        if (heightNode != null) {
          string h = heightNode.InnerText;
          height = double.Parse(h);
        }

        //for width
        StringBuilder WidthNodePath = new StringBuilder();
        WidthNodePath.Append(FEATURE_PATH);
        WidthNodePath.Append("/");
        WidthNodePath.Append(OPTION_TAG);
        WidthNodePath.AppendFormat(NAME_ATTR_FORMAT2, node_name);
        WidthNodePath.Append("/");
        WidthNodePath.Append(SCORED_PROPERTY_TAG);
        WidthNodePath.AppendFormat(NAME_ATTR_FORMAT, nm.psk_prefix, "MediaSizeWidth");
        WidthNodePath.Append("/");
        WidthNodePath.Append(VALUE_TAG);
        XmlNode widthNode = _xmlDocument_pc.SelectSingleNode(WidthNodePath.ToString(), nm.namespace_manager);
        // Width defaults to 0 in the same way and parses with the same rules as height.
        double width = 0;
        if (widthNode != null) {
          string w = widthNode.InnerText;
          width = double.Parse(w);
        }
        // Add an option.
        PageMediaSizeSettings setting =
          new PageMediaSizeSettings(option_name, width, height);
        // Options are added in document order, and duplicate names are kept as separate entries.
        _capabilities.Add(setting);
      }

    }

    /// <summary>
    /// Selects nodes at FEATURE_PATH/Option/NAME_ATTR relative to the root element and logs any
    /// XPathException at debug level instead of rethrowing it.
    /// </summary>
    public XmlNodeList GetOptionNodes(XmlDocument xmldoc_pc) {

      XmlNodeList optionNodes = null;

      // Get option list from this features.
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
    public ReadOnlyCollection<PageMediaSizeSettings> Capabilities {
      // Each call returns a new read-only wrapper over the live list; callers cannot add or remove
      // entries through it.
      get {
        return new ReadOnlyCollection<PageMediaSizeSettings>(_capabilities);
      }
    }
  }
}

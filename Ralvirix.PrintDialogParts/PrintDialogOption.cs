/*
 * Defines the shape of the XML option file that XmlSerializer reads into PrintDialogOption, plus a
 * set of fixed string keys. Element names in the sample map one to one onto property names, and
 * each PrinterInfo element becomes one list entry.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ralvirix.ClientPortal.PrintDialogParts
{
    // ==============================================================
    // オプションファイル（成果物：PrintDialogPartsOption.xml）
    // ==============================================================
    //<?xml version="1.0" encoding="utf-8"?>
    //<PrintDialogOption xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" xmlns:xsd="http://www.w3.org/2001/XMLSchema">
    //  <CheckColor>false</CheckColor>
    //  <CheckDuplex>false</CheckDuplex>
    //  <CheckNUp>false</CheckNUp>
    //  <ShowPrintDialog>PreviewDialog</ShowPrintDialog>
    //  <BackgroundImage>simple</BackgroundImage>

    //  <PrinterList>
    //    <PrinterInfo>
    //      <Name>Printer 01</Name>
    //    </PrinterInfo>
    //    <PrinterInfo>
    //      <Name>Printer 02</Name>
    //    </PrinterInfo>
    //  </PrinterList>
    //</PrintDialogOption>

    // PrinterInfo

    /// <summary>
    /// Printer情報
    /// </summary>
    public class PrinterInfo
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// オプション情報
    /// </summary>
    public class PrintDialogOption
    {
        /// <summary>
        /// A bool element left out of the file keeps the default false; each of the three flags
        /// becomes one "1" or "0" slot in the usage log entry.
        /// </summary>
        public bool CheckColor { get; set; }
        public bool CheckDuplex { get; set; }
        public bool CheckNUp { get; set; }
        /// <summary>
        /// Must be "PreviewDialog" or "EasyPrintDialog", and BackgroundImage must be "simple",
        /// "pop" or "green"; other values, or an absent element, make CheckParams fail.
        /// </summary>
        public string ShowPrintDialog { get; set; }
        public string BackgroundImage { get; set; }
        /// <summary>
        /// Order matters: after uninstalled printers are removed, the first remaining entry is the
        /// printer the job uses.
        /// </summary>
        public List<PrinterInfo> PrinterList { get; set; }
    }

    // ExtentionInfo定数定義
    internal static class ExtentionInfoConsts
    {
        /// <summary>
        /// Each constant is a fixed key string, with the value spelled out in its constant name.
        /// </summary>
        internal static readonly string ROLL_UP_DOCUMENT = "RollUpDocument";
        internal static readonly string JOB_INFO_1 = "JobInfo1";
        internal static readonly string OUTPUT = "Output";
        internal static readonly string RALVIRIX_PRINT_TICKET = "RalvirixPrintTicket";
        internal static readonly string PUBLIC_PRINT_TICKET = "PublicPrintTicket";
        internal static readonly string INPUT_XPS_PAGE_PRINTTICKET = "InputXPSPagePrintTicketList";
    }
}

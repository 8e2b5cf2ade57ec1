/*
 * Codes for WholePrintTicketException; InvalidPrintTicket is zero, the default.
 */
namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    /// <summary>
    /// 例外コード。サブルーチンと一致していること。
    /// </summary>
    public enum WholePrintTicketExceptionCode
    {
        InvalidPrintTicket = 0,
        InvalidPrinterName,
    }
}

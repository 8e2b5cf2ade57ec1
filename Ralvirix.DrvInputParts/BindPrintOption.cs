/*
 * Holds the timer interval in milliseconds, deserialized from BindPrintOption.xml.
 */
namespace Ralvirix.ClientPortal.DrvInputParts
{
    public class BindPrintOption
    {
        public double Interval { get; set; }
        public BindPrintOption() { }
    }
}

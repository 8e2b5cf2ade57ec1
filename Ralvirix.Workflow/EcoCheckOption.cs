/*
 * Holds three boolean flags: CheckColor, CheckDuplex and CheckNUp.
 */
namespace Ralvirix.ClientPortal.Workflow
{
    public class EcoCheckOption
    {
        public bool CheckColor { get; set; }
        public bool CheckDuplex { get; set; }
        public bool CheckNUp { get; set; }
    }
}

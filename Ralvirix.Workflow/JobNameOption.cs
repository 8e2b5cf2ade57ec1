namespace Ralvirix.ClientPortal.Workflow
{
    public class JobNameOption
    {
        public bool IgnoreCase { get; set; }
    }
}

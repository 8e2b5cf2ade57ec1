namespace Ralvirix.ClientPortal.RuleBasedApp
{
    //--------------------------------
    // CloseHandler
    //--------------------------------
    delegate void CloseHandler();

    /// <summary>
    /// Handle for process destruction
    /// </summary>
    class CloseHandle
    {

        /// <summary>
        /// Invoked by OnClose; with no subscriber it does nothing.
        /// </summary>
        public event CloseHandler close;

        /// <summary>
        /// Handler method for process destruction.
        /// </summary>
        public void OnClose()
        {
            // With no subscriber OnClose does nothing. Handlers run in subscription order on the
            // calling thread.
            if (close != null)
            {
                close();
            }
        }
    }
}

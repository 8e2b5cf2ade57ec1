using System;

namespace Ralvirix.ClientPortal.RuleBasedApp
{
    //--------------------------------
    // ProcessCheckHandler
    //--------------------------------
    delegate bool ProcessCheckHandler();

    /// <summary>
    /// Handle for process destruction
    /// </summary>
    class ProcessCheckHandle
    {

        public event ProcessCheckHandler processCheck;

        /// <summary>
        ///  Handler method for process destruction
        /// </summary>
        /// <returns>If there is an editing client, it returns true.
        /// Else, return false.
        /// </returns>
        public bool OnProcessCheck()
        {
            // set the default value to false
            bool result = false;

            // Subscribers are called in order until one returns true, and the rest are skipped.
            // Invoking the event directly would return only the last handler's result.
            if (processCheck != null)
            {
                // Get the invocation list
                Delegate[] delegateList = processCheck.GetInvocationList();

                ProcessCheckHandler handler;
                foreach (Delegate delegateMethod in delegateList)
                {
                    handler = (ProcessCheckHandler)delegateMethod;
                    // A throwing handler stops the loop and the exception reaches the caller.
                    if (handler())
                    {
                        // If called method returns true, 
                        // it means there is an editing client.
                        result = true;
                        break;
                    }
                }
            }


            return result;
        }

    }
}

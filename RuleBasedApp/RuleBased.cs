using System;
using System.Threading;
using Ralvirix.ClientPortal.Workflow;
using Ralvirix.Pslib.Util;

namespace Ralvirix.ClientPortal.RuleBasedApp
{
    class RuleBased
    {

        /// <summary>
        /// Lock object for the FlowManager
        /// </summary>
        private static object _lockObject = new object();

        /// <summary>
        /// FlowManager class reference
        /// </summary>
        private FlowManager _flowManager;

        /// <summary>
        /// _autoResetEvent keeps RuleBasedThread waiting until OnClose signals it. The second event
        /// lets OnClose wait until that thread has started creating the FlowManager.
        /// </summary>
        private AutoResetEvent _autoResetEvent = new AutoResetEvent(false);
        private AutoResetEvent _autoResetEvent_FlowManagerCreated = new AutoResetEvent(false);

        /// <summary>
        /// OnProcessCheck
        /// </summary>
        /// <returns>
        /// True:  Exists a selected job or a client open which shows a job detail information.
        /// False: The other case.
        /// </returns>
        public bool OnProcessCheck()
        {

            // Reports false until the FlowManager exists.
            if (_flowManager != null && _flowManager.IsProcessing())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// OnClose
        /// </summary>
        public void OnClose()
        {
            try
            {
                if (_autoResetEvent_FlowManagerCreated != null)
                {
                    Logger.Debug("Waiting creating FlowManager...");
                    // Blocks until RuleBasedThread has entered its lock.
                    _autoResetEvent_FlowManagerCreated.WaitOne();
                    Logger.Debug("FlowManager created.");
                }

                // The created event is set inside the lock before construction, so this lock waits
                // until the FlowManager constructor has finished.
                lock (_lockObject)
                {
                    if (_flowManager != null)
                    {
                        Logger.Debug("*** Close FlowManager. *** ");
                        _flowManager.Close();
                    }
                }
            }
            finally
            {
                try
                {
                    if (_autoResetEvent != null)
                    {
                        // Alert another thread after close FlowManager.
                        _autoResetEvent.Set();

                        _autoResetEvent.Close();
                        _autoResetEvent = null;
                    }
                }
                catch
                {
                    // Do nothing
                }
            }
        }

        /// <summary>
        /// The thread of rule services
        /// </summary>
        public void RuleBasedThread()
        {
            try
            {
                // Create FlowManager class
                lock (_lockObject)
                {
                    if (_autoResetEvent_FlowManagerCreated != null)
                    {
                        // Set while holding the lock, so OnClose cannot reach _flowManager until
                        // it is assigned.
                        _autoResetEvent_FlowManagerCreated.Set();
                    }

                    _flowManager = new FlowManager();
                }

                if (_autoResetEvent != null)
                {
                    // The thread stays here until OnClose signals.
                    _autoResetEvent.WaitOne();
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("Exception occurred. " + ex.Message + "\r\n" + ex.StackTrace);
            }
        }
    }
}

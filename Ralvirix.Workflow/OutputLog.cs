namespace Ralvirix.ClientPortal.Workflow
{
	/// <summary>
	/// Holds no state; being internal, only this assembly can use it.
	/// </summary>
	internal class OutputLog
	{
        /// <summary>
        /// Initializes a new instance of the OutputLog class.
        /// </summary>
        public OutputLog()
		{
        }
	}
}

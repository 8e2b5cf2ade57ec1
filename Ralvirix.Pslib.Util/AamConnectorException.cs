using System;

namespace Ralvirix.Pslib.Util
{
    /// <summary>
    /// An exception class that is thrown by the classes connecting to AamConnector. AamConnector is an application implemented in a plug-in for authentication of users and sending Accountings.
    /// <para>ConnectionStatus holds the status of the connection to AamConnector, such as success(200), error(500), ssl error(600) and bad parameter(400), or a status naming an authentication or accounting error.</para>
    /// <para>AamStatus holds the status obtained from AAM-S (application that authenticates users), or the accounting status returned by AamConnector.</para>
    /// </summary>
    public class AamConnectorException : Exception
    {
        /// <summary>
        /// A member variable containing an enum-like status value sent from AamConnector in AAM-R. If a connection to AamConnector succeeds, set it to success.
        /// </summary>
        public readonly string ConnectionStatus;
        /// <summary>
        /// A member variable containing an enum-like status value sent from AAM-S in Authentication. If it succeeds in authenticating to AAM-S, set it to success.
        /// </summary>
        public readonly string AamStatus;

        /// <summary>
        /// AamConnectorException constructor.
        /// </summary>
        /// <param name="message">A message about the exception.</param>
        public AamConnectorException(string message)
            : base(message)
        {
            // Both statuses start as empty strings, not null, so callers can compare them without
            // a null check.
            this.ConnectionStatus = "";
            this.AamStatus = "";
        }

        /// <summary>
        /// AamConnectorException constructor.
        /// </summary>
        /// <param name="message">A message about the exception.</param>
        /// <param name="connectionStatus">An enum-like status value sent from AamConnector in AAM-R. If a connection to AamConnector succeeds, set it to success.</param>
        public AamConnectorException(string message, string connectionStatus)
            : base(message)
        {
            // AamStatus stays empty. CheckConnection uses this overload with the received
            // connection.status or NOT_REACHED, where no AAM-S status exists.
            this.ConnectionStatus = connectionStatus;
            this.AamStatus = "";
        }

        /// <summary>
        /// AamConnectorException constructor.
        /// </summary>
        /// <param name="message">A message about the exception.</param>
        /// <param name="connectionStatus">An enum-like status value sent from AamConnector in AAM-R. If a connection to AamConnector succeeds, set it to success.</param>
        /// <param name="aamStatus">An enum-like status value sent from AAM-S in Authentication. If it succeeds in authenticating to AAM-S, set it to success.</param>
        public AamConnectorException(string message, string connectionStatus, string aamStatus)
            : base(message)
        {
            // Neither value is checked, so a null passed here stays null, unlike the empty strings
            // set by the other constructors. ClientPortalAamConnector passes a marker such as
            // "aamAuthenticationError" or "AccountingError" as connectionStatus and the raw status
            // as aamStatus.
            this.ConnectionStatus = connectionStatus;
            this.AamStatus = aamStatus;
        }
    }
}

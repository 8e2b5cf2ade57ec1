using System.Collections.Generic;
namespace Ralvirix.Pslib.Util.WebClient
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Xml;
	using System.Xml.Serialization;
	using System.Configuration;
	using System.Collections.Specialized;

	/// <summary>
	/// Manage to connect via Http to AamConnector.
	/// </summary>
	public class ClientPortalAamConnector : ClientPortalConnector
	{
		/// <summary>
		/// ClientPortalAamConnector Constructor.
		/// </summary>
		public ClientPortalAamConnector()
		{
			// With "\r\n" as the newline, ParseProperties turns each pair into "\n" before
			// splitting, and a response with bare "\n" still splits correctly.
			ResponseNewLine = Environment.NewLine;
			// Parse can be replaced. Assigning ParseXml, which has the same signature, makes
			// GetResult read the XML properties format instead.
			Parse = new ParseDelegate(ParseProperties);
		}

		/// <summary>
		/// Collection of properties.
		/// </summary>
		public class Property
		{
			/// <summary>
			/// Login user name property.
			/// </summary>
			public static readonly string LOGIN_USER_NAME = "name";

			/// <summary>
			/// Name property.
			/// </summary>
			public static readonly string NAME = "user";
		}

		private static readonly string URI_GET_CURRENT_USER_FORMAT = "http://localhost:{0}/slnx/connector/aam/getCurrentUserInfo";
		/// <summary>
		/// Built once, when the type is first used, from HttpPortNumber. A later change to the
		/// setting is not seen until the process restarts. If the setting is empty, IsEnabled fails
		/// and Connect returns null before the URI is used.
		/// </summary>
		private static readonly string URI_GET_CURRENT_USER = string.Format(URI_GET_CURRENT_USER_FORMAT, ConfigurationManager.AppSettings["HttpPortNumber"]);
		private static readonly string URI_ACCOUNTING_FORMAT = "http://localhost:{0}/slnx/print/accounting/account";
		private static readonly string URI_ACCOUNTING = string.Format(URI_ACCOUNTING_FORMAT, ConfigurationManager.AppSettings["HttpPortNumber"]);
		private static readonly string CONNECTOR_PROPERTY_CONNECTION_STATUS = "connection.status";

		/// <summary>
		/// If it succeeds in the connection from AamConnectorClient in plug-in, set this enum-like value.
		/// </summary>
		public static readonly string CONNECTOR_STATUS_CONNECTION_SUCCESS = "200";

		/// <summary>
		/// If it fails in the connection from AamConnectorClient in plug-in, set this enum-like value.
		/// </summary>
		public static readonly string CONNECTOR_STATUS_CONNECTION_ERROR = "500";

		/// <summary>
		/// If it fails in the connection from AamConnectorClient in plug-in, set this enum-like value.
		/// </summary>
		public static readonly string CONNECTOR_STATUS_SSL_ERROR = "600";

		/// <summary>
		/// If it fails in the connection from AamConnectorClient in plug-in because of reaching to AamConnector, set this enum-like value.
		/// </summary>
		public static readonly string CONNECTOR_STATUS_BAD_PARAMETER = "400";

		/// <summary>
		/// The parameter of the parameter to send to file for accounting.
		/// </summary>
		public static readonly string CONNECTOR_PARAMETER_ACCOUNTING_FILE = "file";

		/// <summary>
		/// If AamConnector could not be reached, this enum-like value is set.
		/// </summary>
		public static readonly string NOT_REACHED = "NotRechedToAamConnector";
		private static readonly string AAM_PROPERTY_STATUS = "status";
		/// <summary>
		/// "000" means success for both authentication and accounting. The match is exact, so "0"
		/// or " 000" count as failures.
		/// </summary>
		private static readonly string AAM_STATUS_AUTHENTICATION_SUCCESS = "000";
		private static readonly string CONNECTOR_PROPERTY_STATUS = "status";
		private static readonly string CONNECTOR_STATUS_ACCOUNTING_SUCCESS = "000";
		private static readonly string CONNECTOR_STATUS_ACCOUNTING_ERROR = "AccountingError";
		
		/// <summary>
		/// If you get AAM-R was failed to get user's information from AAM-S, this enum-like value is set.
		/// </summary>
		public static readonly string AAM_STATUS_AUTHENTICATION_ERROR = "aamAuthenticationError";

		/// <summary>
		/// Return current user information via Http.
		/// </summary>
		/// <returns>Current user information.</returns>
		public Dictionary<string, string> GetCurrentUserInfo()
		{
			Dictionary<string, string> props = null;

			try
			{
				Uri uri = new Uri(URI_GET_CURRENT_USER);
				// Connect returns null when disabled or on any transport error, and
				// CheckConnection turns that null into an AamConnectorException with NOT_REACHED.
				props = Connect(uri, new NameValueCollection());
				// The connection is checked first, so a failed call reports its connection.status
				// rather than a missing AAM status.
				CheckConnection(props, URI_GET_CURRENT_USER);
				CheckGetCurrentUserInfoStatus(props, URI_GET_CURRENT_USER);
			}
			catch (Exception ex)
			{
				// "throw;" keeps the original stack trace. The check methods also log, so one
				// failure is logged twice.
				Logger.Error(ex.ToString());
				throw;
			}

			return props;
		}

		/// <summary>
		/// Return any user information via Http.
		/// </summary>
		/// <param name="name">Any key to obtain.</param>
		/// <returns>Any user information.</returns>
		public string GetCurrentUserInfo(string name)
		{
			Dictionary<string, string> props = GetCurrentUserInfo();
			string userName = null;
			// name must not be null, because ToString is called on it. A missing key returns null
			// and is logged at Info, while a failed call still throws.
			if (!props.TryGetValue(name.ToString(), out userName))
			{
				Logger.Info(string.Format("[{0}] key is Not Found .", name));
				return null;
			}

			return userName;
		}

		/// <summary>
		/// Send accounting data to Web API.
		/// </summary>
		/// <param name="accoutingFilePath">An accounting file path.</param>
		public void SendAccounting(string accoutingFilePath)
		{
			Dictionary<string, string> props = null;

			try
			{
				Uri uri = new Uri(URI_ACCOUNTING);

				NameValueCollection nameValueCollection = new NameValueCollection();
				// Only the file name is sent; the directory part of accoutingFilePath is dropped.
				string accountingFileName = Path.GetFileName(accoutingFilePath);
				Logger.Debug(string.Format("file name: {0}", accountingFileName));
				nameValueCollection.Add(CONNECTOR_PARAMETER_ACCOUNTING_FILE, accountingFileName);

				props = Connect(uri, nameValueCollection);
				CheckConnection(props, URI_ACCOUNTING);
				CheckSendAccountingStatus(props, URI_ACCOUNTING);
			}
			catch (Exception ex)
			{
				Logger.Error(ex.ToString());
				throw;
			}
		}

		protected override Dictionary<string, string> GetResult(String response)
		{
			// Uses whatever Parse currently holds, so a null Parse throws NullReferenceException
			// here.
			return Parse(response, ResponseNewLine);
		}

		private void CheckConnection(Dictionary<string, string> props, String uri)
		{
			String message;
			// A null means no response was produced. An empty body gives an empty dictionary
			// instead, which then fails the key check below with a plain Exception.
			if (props == null)
			{
				message = string.Format("Failed to call Java Web API. URI: [{0}].", uri);
				Logger.Error(message);
				throw new AamConnectorException(message, ClientPortalAamConnector.NOT_REACHED);
			}

			// connection.status ( REST API status )
			String connectionStatus;
			if (props.TryGetValue(CONNECTOR_PROPERTY_CONNECTION_STATUS, out connectionStatus))
			{
				// Any value other than exactly "200" is raised with that value as
				// ConnectionStatus, for example "500", "600" or "400".
				if (connectionStatus != CONNECTOR_STATUS_CONNECTION_SUCCESS)
				{
					message = string.Format("Connection Failed. {0}:{1}.", CONNECTOR_PROPERTY_CONNECTION_STATUS, connectionStatus);
					Logger.Error(message);
					throw new AamConnectorException(message, connectionStatus);
				}
			}
			else
			{
				message = string.Format("AamConnector returned unexpected response. AamConenctor:{0} is not found.", CONNECTOR_PROPERTY_CONNECTION_STATUS);
				Logger.Error(message);
				// A missing key throws a plain Exception, not AamConnectorException, so a handler
				// that only catches AamConnectorException will not see it.
				throw new Exception(message);
			}
		}

		private void CheckGetCurrentUserInfoStatus(Dictionary<string, string> props, String uri)
		{
			// aam.status ( authentication succeed/fail )
			String aamStatus;
			if (props.TryGetValue(AAM_PROPERTY_STATUS, out aamStatus))
			{
				if (aamStatus != AAM_STATUS_AUTHENTICATION_SUCCESS)
				{
					var message = string.Format("User authentication has failed. AAM-S returns {0}:{1}.", AAM_PROPERTY_STATUS, aamStatus);
					Logger.Error(message);
					// ConnectionStatus carries the marker "aamAuthenticationError", and AamStatus
					// carries what AAM-S returned.
					throw new AamConnectorException(message, AAM_STATUS_AUTHENTICATION_ERROR, aamStatus);
				}
			}
			else
			{
				var message = string.Format("AAM-S returned unexpected response. AAM-S:{0} is not found.", AAM_PROPERTY_STATUS);
				Logger.Error(message);
				throw new Exception(message);
			}
		}

		private void CheckSendAccountingStatus(Dictionary<string, string> props, String uri)
		{
			// status
			String accountingStatus;
			if (props.TryGetValue(CONNECTOR_PROPERTY_STATUS, out accountingStatus))
			{
				if (accountingStatus != CONNECTOR_STATUS_ACCOUNTING_SUCCESS)
				{
					string message = string.Format("Send Accounting failed. AamConnector returns {0}:{1}.", CONNECTOR_PROPERTY_STATUS, accountingStatus);
					Logger.Error(message);
					// ConnectionStatus carries the marker "AccountingError", and AamStatus carries
					// the status AamConnector returned.
					throw new AamConnectorException(message, CONNECTOR_STATUS_ACCOUNTING_ERROR, accountingStatus);
				}
			}
			else
			{
				var message = string.Format("AamConnector returned unexpected response. AamConnector:{0} is not found.", CONNECTOR_PROPERTY_STATUS);
				Logger.Error(message);
				throw new Exception(message);
			}
		}

		public delegate Dictionary<string, string> ParseDelegate(String response, String responseNewLine);

		public ParseDelegate Parse { get; set; }

		public String ResponseNewLine { get; set; }

		public Dictionary<string, string> ParseProperties(string response, string responseNewLine)
		{
			Dictionary<string, string> props = new Dictionary<string, string>();

			response = response.Replace(responseNewLine, "\n");
			String[] propsValues = response.Split('\n');

			foreach (String propsValue in propsValues)
			{
				if (propsValue.StartsWith("#")) continue;
				// Blank lines and other lines without '=' are skipped, as are lines starting with
				// '#'.
				if (!propsValue.Contains('=')) continue;

				// The line is split on every '=', so "a=b=c" keeps only "b" as the value. A
				// repeated key makes Add throw ArgumentException.
				String[] propsValueSplit = propsValue.Split('=');
				props.Add(propsValueSplit[0], propsValueSplit[1]);
			}

			return props;
		}

		public Dictionary<string, string> ParseXml(string response, string responseNewLine)
		{
			var xmlSerializer = new XmlSerializer(typeof(Properties));

			Properties props = null;
			// DTDs are prohibited and no resolver is set, so the reader resolves no external
			// entities from the response.
			using (MemoryStream stream = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(response)))
			using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
			{
				props = (Properties)xmlSerializer.Deserialize(reader);
			}

			// A repeated key, or an entry without a key attribute, makes ToDictionary throw. An
			// entry with no text gets a null value.
			return props.entries.ToDictionary(entry => entry.key, entry => entry.value);
		}

		[XmlRoot(ElementName = "properties")]
		public class Properties
		{
			[XmlElement(ElementName = "entry")]
			public List<Entry> entries { get; set; }
		}

		[XmlRoot]
		public class Entry
		{
			[XmlAttribute]
			public string key { get; set; }

			[XmlText]
			public string value { get; set; }
		}
	}
}

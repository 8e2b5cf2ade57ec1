using System.Configuration;
using System.Collections.Generic;
using System.Net;
using System.Collections.Specialized;
using System;
using System.Text;

namespace Ralvirix.Pslib.Util.WebClient
{
    /// <summary>
    /// Manage to connect via Http to Ralvirix Client Portal as an abstract class.
    /// </summary>
    public abstract class ClientPortalConnector
    {
        protected static readonly string PARENT_ID = "ParentID";
        protected static readonly string PORT_NUMBER = "HttpPortNumber";
        /// <summary>
        /// IsEnabled requires ParentID to start with this prefix; for example
        /// "com.ralvirix.gamelan.plugin.print.bindprint" qualifies.
        /// </summary>
        private static readonly string CLIENT_PORTAL_ID = "com.ralvirix.gamelan";

        /// <summary>
        /// ClientPortalConnector Constructor
        /// </summary>
        protected ClientPortalConnector()
        {
        }

        /// <summary>
        /// Connect via Http to Ralvirix Client Portal.
        /// </summary>
        /// <param name="uri"> an URI to connect.</param>
        /// <param name="nameValueCollection">A parameter to send to an URI.</param>
        /// <returns>A dict from responses.</returns>
        protected virtual Dictionary<string, string> Connect(Uri uri, NameValueCollection nameValueCollection)
        {
            // A disabled configuration returns null, the same as a transport failure, so callers
            // cannot tell the two apart.
            if (!IsEnabled())
            {
                Logger.Error("Not supported.");
                return null;
            }

            System.Net.WebClient webClient = new System.Net.WebClient();
            try
            {
                // Http POST
                Byte[] responseBytes = webClient.UploadValues(uri, nameValueCollection);

                // Response to dict
                if (responseBytes.Length == 0)
                {
                    // An empty body gives an empty dictionary, not null, so it counts as reaching
                    // the server.
                    return new Dictionary<string, string>();
                }

                String response = Encoding.GetEncoding("UTF-8").GetString(responseBytes);
                return GetResult(response);
            }
            catch (Exception ex)
            {
                // Every exception, including one thrown while GetResult parses the response, is
                // logged by message only and turned into null.
                Logger.Error(ex.Message);
                return null;
            }
        }


        /// <summary>
        /// Connect via Http to Ralvirix Client Portal.
        /// </summary>
        /// <param name="uri"> an URI to connect.</param>
        /// <param name="nameValueCollection">A parameter to send to an URI.</param>
        protected virtual void ConnectAsync(Uri uri, NameValueCollection nameValueCollection)
        {
            // Unlike Connect, a disabled configuration throws NotSupportedException here.
            if (!IsEnabled())
            {
                Logger.Error("Not supported.");
                throw new NotSupportedException();
            }

            System.Net.WebClient webClient = new System.Net.WebClient();
            // UploadValuesAsync returns once the request has started. The response and any later
            // error are never observed, and only a WebException raised while starting is caught.
            try
            {
                Logger.Debug("Start UploadValuesAsync");
                // Http POST
                webClient.UploadValuesAsync(uri, nameValueCollection);
                Logger.Debug("Endt UploadValuesAsync");
            }
            catch (WebException e)
            {
                Logger.Error(e.Message);
            }
        }

        protected virtual Dictionary<string, string> GetResult(String response)
        {
            Dictionary<string, string> props = new Dictionary<string, string>();

            // The default format is "k1=v1&k2=v2"; for example, "a=1&b=2" gives a→1 and b→2.
            // Values are not URL-decoded. A part without '=' throws IndexOutOfRangeException, and
            // a repeated key throws ArgumentException.
            String[] propsValues = response.Split('&');

            foreach (String propsValue in propsValues)
            {
                String[] propsValueSplit = propsValue.Split('=');
                props.Add(propsValueSplit[0], propsValueSplit[1]);
            }

            return props;
        }

        /// <summary>
        /// If the values are described in config exist, return true.
        /// </summary>
        /// <returns>Whether the values are described in config or not.</returns>
        protected virtual bool IsEnabled()
        {
            // Read on every call, unlike the URIs that derived classes compute once at type load.
            string parentId = ConfigurationManager.AppSettings["ParentID"];
            string portNumber = ConfigurationManager.AppSettings["HttpPortNumber"];

            // If the values don't exist in config, return false.
            if (parentId != null && parentId.StartsWith(CLIENT_PORTAL_ID) && !string.IsNullOrEmpty(portNumber))
            {
                return true;
            }
            return false;
        }
    }
}

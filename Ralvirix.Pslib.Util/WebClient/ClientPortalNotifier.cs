using System.Collections.Specialized;
using System.Configuration;
using System;
using System.Collections.Generic;
using System.Net;

namespace Ralvirix.Pslib.Util.WebClient
{
    /// <summary>
    /// Notifier Client of Balloon notification API.
    /// </summary>
    public class ClientPortalNotifier : ClientPortalConnector
    {
    	/// <summary>
    	/// The balloon is requested from a local HTTP endpoint on the port named by the
    	/// HttpPortNumber app setting.
    	/// </summary>
    	private static readonly String URI_FORMAT = "http://localhost:{0}/core/ui/TrayIcon/showBalloon";
        /// <summary>
        /// Uri of ShowBalloon.
        /// </summary>
    	private static readonly String URI = String.Format(URI_FORMAT, ConfigurationManager.AppSettings["HttpPortNumber"]);

    	private static readonly String KEY_TITLE = "title";
        private static readonly String KEY_BODY = "body";
        private static readonly String KEY_TYPE = "type";
        private static readonly String KEY_AUTOHIDE = "autoHide";

        /// <summary>
        /// ShowBalloon sends the member names as the type value, so renaming a member changes what
        /// the endpoint receives.
        /// </summary>
        private enum VALUE_TYPE { ERROR, INFO, WARNING, NONE } 

        /// <summary>
        /// Request to show a balloon as the error icon.
        ///</summary>
        /// <param name="title">Balloon title.</param>
        /// <param name="body">Balloon contents.</param>
        /// <param name="autoHide">Whether balloon auto hide is or not.</param>
        /// <returns>Request result.</returns>
        public static bool Error(String title, String body, bool autoHide = true)
        {
            // The body is logged at INFORMATION level for every balloon type, before the request
            // and whatever its outcome.
            Logger.Info(body);
            ClientPortalNotifier notifier = new ClientPortalNotifier();
            return notifier.ShowBalloon(title, body, VALUE_TYPE.ERROR.ToString(), autoHide);
        }
         
        /// <summary>
        /// Request to show a balloon as the normal icon.
        /// </summary>
        /// <param name="title">Balloon title.</param>
        /// <param name="body">Balloon contents.</param>
        /// <param name="autoHide">Whether balloon auto hide is or not.</param>
        /// <returns>Request result.</returns>
        public static bool Info(String title, String body, bool autoHide = true)
        {
            Logger.Info(body);
            ClientPortalNotifier notifier = new ClientPortalNotifier();
            return notifier.ShowBalloon(title, body, VALUE_TYPE.INFO.ToString(), autoHide);
        }

        /// <summary>
        /// Request to show a balloon as the warning icon.
        /// </summary>
        /// <param name="title">Balloon title.</param>
        /// <param name="body">Balloon contents.</param>
        /// <param name="autoHide">Whether balloon auto hide is or not.</param>
        /// <returns>Request result.</returns>
        public static bool Warning(String title, String body, bool autoHide)
        {
            Logger.Info(body);
            ClientPortalNotifier notifier = new ClientPortalNotifier();
            return notifier.ShowBalloon(title, body, VALUE_TYPE.WARNING.ToString(), autoHide);
        }

        /// <summary>
        /// Request to show a balloon without any icon.
        /// </summary>
        /// <param name="title">Balloon title.</param>
        /// <param name="body">Balloon contents.</param>
        /// <param name="autoHide">Whether balloon auto hide is or not.</param>
        /// <returns>Request result.</returns>
        public static bool Notify(String title, String body, bool autoHide = true)
        {
            Logger.Info(body);
            ClientPortalNotifier notifier = new ClientPortalNotifier();
            return notifier.ShowBalloon(title, body, VALUE_TYPE.NONE.ToString(), autoHide);
        }

        private bool ShowBalloon(String title, String body, String type, bool autoHide)
        {
            NameValueCollection valueCollection = new NameValueCollection();
            valueCollection.Add(KEY_TITLE, title);
            valueCollection.Add(KEY_BODY, body);
            valueCollection.Add(KEY_TYPE, type);
            // bool.ToString sends "True" or "False", capitalized.
            valueCollection.Add(KEY_AUTOHIDE, autoHide.ToString());

            // Only a null result counts as failure. An empty dictionary still returns true.
            Dictionary<string, string> props = Connect(new Uri(URI), valueCollection);

            if (props == null)
            {
                return false;
            }
            return true;
        }
    }
}

/*
 * Writes login user name, password and user-name-type settings into the ralvirix
 * JobUserAuthentication feature of a print ticket. The three properties are not read from the
 * ticket: the constructor sets them to null, and null means "leave alone". UpdateXmlDocument
 * merges only the non-null settings. Inside an existing feature it updates matching nodes or
 * appends missing ones; when the feature is absent it builds the whole feature. The string
 * settings are stored as Option/ScoredProperty/Value elements, and the type setting as a nested
 * Feature whose Option name carries the enum member.
 */
namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    using System;
    using System.IO;
    using System.Windows.Xps.Packaging;
    using System.Xml;

    using Ralvirix.Pslib.Util;

    internal class JobUserAuthenticationTicket : RalvirixFeaturePrintTicket
    {
        private static string KEYWORD = "JobUserAuthentication";
        private static string LOGIN_USER_NAME = "LoginUserName";
        private static string LOGIN_PASSWORD = "LoginPassword";
        private static string USER_AUTHENTICATION_LOGIN_USER_NAME_TYPE = "UserAuthenticationLoginUserNameType";

        public string LoginUserName
        {
            get;
            set;
        }

        public string LoginPassword
        {
            get;
            set;
        }

        public UserAuthenticationLoginUserNameType? UserAuthenticationLoginUserNameType
        {
            get;
            set;
        }

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="pt_stream">PrintTicketのストリーム</param>
        public JobUserAuthenticationTicket(Stream pt_stream) : base (pt_stream)
        {
            FEATURE_PATH = CreateFeaturePath(nm.ralvirix_prefix, KEYWORD);
            CreateFeatureNode();

            // Starting at null makes IsChanged false until a caller assigns something, so an
            // unused instance leaves the ticket alone.
            LoginUserName = null;
            LoginPassword = null;
            UserAuthenticationLoginUserNameType = null;
        }

        /// <summary>
        /// PrintTicket 用XMLドキュメントを更新します。
        /// </summary>
        protected override void UpdateXmlDocument()
        {
            // Returns before any lookup when none of the three properties has been set.
            if (!IsChanged())
            {
                return;
            }

            XmlNode jobUserAuthentication
                = this._xmlDocPT.DocumentElement.SelectSingleNode(FEATURE_PATH, nm.namespace_manager);

            if (jobUserAuthentication != null)
            {
                // The Option element is only looked up when one of the string properties needs
                // writing.
                if (LoginUserName != null || LoginPassword != null)
                {
                    XmlNode optionElement = jobUserAuthentication.SelectSingleNode(OPTION_TAG, nm.namespace_manager);

                    if (optionElement != null)
                    {
                        if (LoginUserName != null)
                        {
                            // The query is relative to the Option element: the named
                            // ScoredProperty, then its Value child.
                            string queryLoginUserName =
                                SCORED_PROPERTY_TAG +
                                String.Format(NAME_ATTR_FORMAT, nm.ralvirix_prefix, LOGIN_USER_NAME) +
                                "/" + VALUE_TAG;
                            XmlNode loginUserNameNode = optionElement.SelectSingleNode(queryLoginUserName, nm.namespace_manager);
                            // If the Value element exists, only its text is replaced. Otherwise a
                            // new ScoredProperty with its own Value is appended to the Option.
                            if (loginUserNameNode != null)
                            {
                                // Update
                                ((XmlElement)loginUserNameNode).InnerText = LoginUserName;
                            }
                            else
                            {
                                AppendNewLonginUserName((XmlElement)optionElement);
                            }
                        }

                        if (LoginPassword != null)
                        {
                            string queryLoginPassword =
                                SCORED_PROPERTY_TAG +
                                String.Format(NAME_ATTR_FORMAT, nm.ralvirix_prefix, LOGIN_PASSWORD) +
                                "/" + VALUE_TAG;
                            XmlNode loginPasswordNode = optionElement.SelectSingleNode(queryLoginPassword, nm.namespace_manager);
                            if (loginPasswordNode != null)
                            {
                                // Update
                                ((XmlElement)loginPasswordNode).InnerText = LoginPassword;
                            }
                            else
                            {
                                AppendNewLoginPassword((XmlElement)optionElement);
                            }
                        }

                    }
                    else
                    {
                        // The feature has no Option child, so one is built holding whichever
                        // string properties are non-null.
                        AppendNewOption((XmlElement)jobUserAuthentication);
                    }
                }

                if (UserAuthenticationLoginUserNameType != null)
                {
                    // The query starts from the document root and looks for a Feature nested
                    // inside JobUserAuthentication whose name is the user-name-type keyword.
                    string queryUserAuthenticationLoginUserNameType = FEATURE_PATH + "/" + FEATURE_TAG + String.Format(NAME_ATTR_FORMAT, nm.ralvirix_prefix, USER_AUTHENTICATION_LOGIN_USER_NAME_TYPE);
                    XmlNode userAuthenticationLoginUserNameTypeNode = this._xmlDocPT.DocumentElement.SelectSingleNode(queryUserAuthenticationLoginUserNameType, nm.namespace_manager);
                    if (userAuthenticationLoginUserNameTypeNode != null)
                    {
                        XmlNode elem = userAuthenticationLoginUserNameTypeNode.SelectSingleNode(OPTION_TAG, nm.namespace_manager);
                        // ToString on the nullable enum gives the member name, so the result is
                        // the ralvirix prefix joined to that name by NAME_VALUE_FORMAT.
                        string value = String.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, this.UserAuthenticationLoginUserNameType.ToString());
                        ((XmlElement)elem).SetAttribute(NAME_ATTR, value);
                    }
                    else
                    {
                        AppendNewUserAuthenticationLoginUserNameType((XmlElement)jobUserAuthentication);
                    }
                }
            }
            else
            {
                // The feature is missing entirely, so it is built in one step from every property
                // that is set.
                AppendNewJobUserAuthentication();
            }
        }

        /// <summary>
        /// LoginUserName プロパティ、 LoginPassword プロパティ、 UserAuthenticationLoginUserNameType プロパティの
        /// 新規要素をXMLドキュメントに新規に追加します。
        /// </summary>
        private void AppendNewJobUserAuthentication()
        {
            // Feature
            XmlElement newFeatureElement = this._xmlDocPT.CreateElement(FEATURE_TAG, nm.psf_ns);
            newFeatureElement.SetAttribute(NAME_ATTR, String.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, KEYWORD));

            // Option
            if (LoginUserName != null || LoginPassword != null)
            {
                // The Option is only created when there is at least one string to put in it, so no
                // empty Option is written.
                AppendNewOption(newFeatureElement);
            }


            // UserAuthenticationLoginUserNameType
            if (UserAuthenticationLoginUserNameType != null)
            {
                // Added after the Option, so a new feature lists its Option before the nested type
                // feature.
                AppendNewUserAuthenticationLoginUserNameType(newFeatureElement);
            }

            // Append a new printTicket element
            _xmlDocPT.DocumentElement.AppendChild(newFeatureElement);
        }

        /// <summary>
        /// Creates one Option holding a ScoredProperty for each non-null string, user name first,
        /// then password, and attaches it to the given feature element.
        /// </summary>
        private void AppendNewOption(XmlElement newFeatureElement)
        {
            // Option
            XmlElement newOptionElement = this._xmlDocPT.CreateElement(OPTION_TAG, nm.psf_ns);
            if (LoginUserName != null)
            {
                AppendNewLonginUserName(newOptionElement);
            }
            if (LoginPassword != null)
            {
                AppendNewLoginPassword(newOptionElement);
            }

            // Append a new printTicket element
            newFeatureElement.AppendChild(newOptionElement);
        }

        /// <summary>
        /// Builds a nested Feature named for the user-name type, holding one Option whose name is
        /// the prefixed enum member, and attaches it to the given feature.
        /// </summary>
        private void AppendNewUserAuthenticationLoginUserNameType(XmlElement newFeatureElement)
        {
            // UserAuthenticationLoginUserNameType
            XmlElement newUserAuthenticationLoginUserNameTypeElement = this._xmlDocPT.CreateElement(FEATURE_TAG, nm.psf_ns);
            string value = String.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, USER_AUTHENTICATION_LOGIN_USER_NAME_TYPE);
            newUserAuthenticationLoginUserNameTypeElement.SetAttribute(NAME_ATTR, value);

            // Option
            XmlElement newOptionElement2 = this._xmlDocPT.CreateElement(OPTION_TAG, nm.psf_ns);
            value = String.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, this.UserAuthenticationLoginUserNameType.ToString());
            newOptionElement2.SetAttribute(NAME_ATTR, value);

            // Append a new printTicket element
            newUserAuthenticationLoginUserNameTypeElement.AppendChild(newOptionElement2);
            newFeatureElement.AppendChild(newUserAuthenticationLoginUserNameTypeElement);
        }

        /// <summary>
        /// Appends a LoginPassword ScoredProperty with a string-typed Value to the given Option. An
        /// empty password is still written, since callers only skip null.
        /// </summary>
        private void AppendNewLoginPassword(XmlElement newOptionElement)
        {
            XmlElement newPropertyElement = this._xmlDocPT.CreateElement(SCORED_PROPERTY_TAG, nm.psf_ns);
            string value = String.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, LOGIN_PASSWORD);
            newPropertyElement.SetAttribute(NAME_ATTR, value);

            // Value topmost element.
            XmlElement valueElement = this._xmlDocPT.CreateElement(VALUE_TAG, nm.psf_ns);
            // Types the value as an XML Schema string through the xsi namespace, like every string
            // Value these tickets write.
            valueElement.SetAttribute(TYPE_ATTR, nm.xsi_ns, XSD_STRING_VALUE);
            valueElement.InnerText = LoginPassword;

            newPropertyElement.AppendChild(valueElement);
            newOptionElement.AppendChild(newPropertyElement);

        }

        /// <summary>
        /// Same shape as AppendNewLoginPassword, but named LoginUserName and filled from
        /// LoginUserName.
        /// </summary>
        private void AppendNewLonginUserName(XmlElement newOptionElement)
        {
            XmlElement newPropertyElement = this._xmlDocPT.CreateElement(SCORED_PROPERTY_TAG, nm.psf_ns);
            string value = String.Format(NAME_VALUE_FORMAT, nm.ralvirix_prefix, LOGIN_USER_NAME);
            newPropertyElement.SetAttribute(NAME_ATTR, value);


            // Value topmost element.
            XmlElement valueElement = this._xmlDocPT.CreateElement(VALUE_TAG, nm.psf_ns);
            valueElement.SetAttribute(TYPE_ATTR, nm.xsi_ns, XSD_STRING_VALUE);
            valueElement.InnerText = LoginUserName;

            newPropertyElement.AppendChild(valueElement);
            newOptionElement.AppendChild(newPropertyElement);
        }

        /// <summary>
        /// LoginUserName プロパティ、 LoginPassword プロパティ、 UserAuthenticationLoginUserNameType プロパティの
        /// いずれか一つでも値が設定されているかどうかを返します。
        /// </summary>
        /// <returns>いずれか一つでも値が設定されていれば true、そうでなければ false</returns>
        private bool IsChanged()
        {
            // Empty strings count as set; only null means unchanged.
            if (UserAuthenticationLoginUserNameType != null || LoginUserName != null || LoginPassword != null)
            {
                return true;
            }
            return false;
        }
    }
}

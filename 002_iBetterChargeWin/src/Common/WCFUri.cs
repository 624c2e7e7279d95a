/*
 * Builds local named-pipe service addresses by filling in the parts held by ServiceUriBase. Domain
 * and the static base part are fixed and their setters throw, so only the factory methods vary an
 * address. Each factory sets a first part from a user name and then a base path. The
 * single-instance address uses AppUserName plus a caller suffix, while the logging and
 * error-reporting addresses use SystemUserName and no suffix. Both user names are static and
 * shared, so changing one affects every address built afterwards.
 */
using System;

namespace Common
{
    public sealed class WCFUri : ServiceUriBase
    {
        public WCFUri()
        {
        }

        /// <summary>
        /// Captured from Environment.UserName when the type initializes, not on each call.
        /// </summary>
        private static string m_AppUserName = Environment.UserName;

        private static string m_SystemUserName = "System";

        public static string AppUserName
        {
            get
            {
                return m_AppUserName;
            }
            set
            {
                m_AppUserName = value;
            }
        }

        public static string SystemUserName
        {
            get
            {
                return m_SystemUserName;
            }
            set
            {
                m_SystemUserName = value;
            }
        }

        public override string Domain
        {
            get
            {
                return "net.pipe://localhost/";
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override string BaseUriStaticPart
        {
            get
            {
                return "WCF";
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public static WCFUri GetSingleInstanceServiceUri(string suffix)
        {
            WCFUri uri = new WCFUri();
            uri.InitializeFirstPart(AppUserName);
            uri.InitializeBaseUri(@"WCF/SingleInstance");
            uri.InitializeEndpointSuffix(suffix);
            return uri;
        }

        public static WCFUri GetLoggingServiceUri()
        {
            WCFUri uri = new WCFUri();
            uri.InitializeFirstPart(SystemUserName);
            uri.InitializeBaseUri(@"WCF/LogManager");
            return uri;
        }

        public static WCFUri GetErrorReportingServiceUri()
        {
            WCFUri uri = new WCFUri();
            uri.InitializeFirstPart(SystemUserName);
            uri.InitializeBaseUri(@"WCF/ErrorReporting");
            return uri;
        }
    }
}

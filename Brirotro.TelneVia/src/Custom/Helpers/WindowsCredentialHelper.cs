using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Interop;

namespace Brirotro.TelneVia.Custom.Helpers
{
    class WindowsCredentialHelper
    {
        [DllImport("advapi32.dll")]
        public static extern bool LogonUser(string userName, string domainName, string password, int LogonType, int LogonProvider, ref IntPtr phToken);

        /// <summary>
        /// checks the visible windows user credentials
        /// </summary>
        public static bool CheckWindowsCredentials(string userName, string password)
        {
            // Credentials are always checked against the current process user's domain, never one
            // the caller picks.
            return IsValidateCredentials(userName, password, Environment.UserDomainName);
        }

        /// <summary>
        /// checks windows user credentials given by the parameter
        /// </summary>
        private static bool IsValidateCredentials(string userName, string password, string domain)
        {
            IntPtr tokenHandle = IntPtr.Zero;
            // Logon type 2 is an interactive logon and provider 0 is the system default; only
            // LogonUser's success flag is returned.
            return LogonUser(userName, domain, password, 2, 0, ref tokenHandle);
        }

        /// <summary>
        /// gets the windows user name
        /// </summary>
        public static string GetWindowsUserName()
        {
            return Environment.UserName;
        }        
    }
}

/*
 * Checks a Windows account name and password through the native LogonUser call and returns a
 * WindowsIdentity for that account. The name is split into domain and user before the call. The
 * native token is closed once the managed identity has been built from it.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace EvroLor.Utils
{
    public static class ActiveDirectoryUtil
    {
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Meldet "DOMAIN\name" bzw. "name@domain" an der Windows-Domäne an (LOGON32_LOGON_NETWORK, LOGON32_PROVIDER_DEFAULT)
        /// </summary>
        /// <returns>die Windows-Identität (vom Aufrufer freizugeben), null wenn die Anmeldung abgelehnt wurde</returns>
        public static WindowsIdentity PerformAdLogin(string name, string password)
        {
            string domain = null;
            int trenner = name.IndexOf('\\');
            if (trenner >= 0)
            {
                domain = name.Substring(0, trenner);
                name = name.Substring(trenner + 1);
            }
            else if ((trenner = name.IndexOf('@')) >= 0)
            {
                domain = name.Substring(trenner + 1);
                name = name.Substring(0, trenner);
            }

            IntPtr token;
            // A refused logon returns null, and the error code recorded through SetLastError is
            // not read.
            if (!LogonUser(name, domain, password, 2, 0, out token))
                return null;
            try
            {
                // WindowsIdentity dupliziert das Token
                return new WindowsIdentity(token);
            }
            finally
            {
                // The finally block closes the native handle even if the WindowsIdentity
                // constructor throws.
                CloseHandle(token);
            }
        }
    }
}

/*
 * Checks a user name and password and returns a LoginInfo, or null when neither login path
 * succeeds. holeLoginInfo first points the shared SingletonBusinessFacade at the configured
 * connection string and tries its manual login. If that gives no LoginInfo, it splits the name
 * into user and domain, checks the credentials with the Windows LogonUser call, and logs in
 * through the facade using the account's SID. Any exception in the outer block is logged and ends
 * in null.
 */
using System;
using System.Windows;
using Evrolor.Zeiterfassung.Logic;
using Evrolor.Zeiterfassung.Data;
using System.Runtime.InteropServices;
using System.Configuration;
using Evrolor.Zeiterfassung.Database;
using System.Security.Principal;
using System.Web;
using System.Security.Authentication;

namespace Zeiterfassung.WebClient.MVC4.Controllers
{
    public class checkLoginInput
    {

        // Benutzerlogin neu über WM-Win_Logon_Credentials
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool LogonUser(String lpszUsername, String lpszDomain, String lpszPassword, int dwLogonType, int dwLogonProvider, out IntPtr phToken);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);
        private string nutzer { get; set; }
        private string passwd { get; set; }

        /// <summary>
        /// The credentials are stored unchanged and only read when holeLoginInfo runs. A null name
        /// makes the Contains check throw, and the outer catch then returns null.
        /// </summary>
        public checkLoginInput(string benutzer, string passwort)
        {
            nutzer = benutzer;
            passwd = passwort;
        }

        public LoginInfo holeLoginInfo()
        {
            LoginInfo LoginInformation = null;
            try
            {
                SingletonBusinessFacade SBF = SingletonBusinessFacade.Instance;

                // Connection-String muss aus der MVC4-Anwendung heraus gekrallt werden
                SBF.ConnectionString = ConfigurationManager.ConnectionStrings["UM4_DataConnectionString"].ConnectionString;

                ManualLoginCredentials data = new ManualLoginCredentials() { Name = nutzer, Password = passwd };

                // Versuche, das Login zuerst über die übliche Redmine- / MSSQL-Verbindung zu beschaffen
                // - aus WCF-DirectLogin-Test
                try
                {
                    // This call has its own catch, so an exception here is only logged and the
                    // Windows logon below still runs.
                    LoginInformation = SBF.LoginManual(data, false);
                }
                catch(Exception ex)
                {
                    EvroLor.Utils.Data.BL.AppLogManager.Error(ex, EvroLor.Utils.LogAppModul.Client);
                }
               

                if (LoginInformation == null)
                {
                    // Wenn es nicht geklappt hat, verwende WM-Win-Logon_Credentials
                    IntPtr tokenUser = System.IntPtr.Zero;

                    string Domainauth = null; // Wird abhängig von "\\" oder "@" aus dem Nutzernamen erzeugt
                    string Nutzerauth = null; // Der um Domainauth bereinigte Nutzername

                    string Passwortauth = passwd;

                    if (nutzer.Contains("\\"))
                    {
                        string[] NutzerTeile = nutzer.Split('\\');
                        Domainauth = NutzerTeile[0];
                        Nutzerauth = NutzerTeile[1];
                    }
                    else
                    {
                        if (nutzer.Contains("@"))
                        {
                            string[] NutzerTeile = nutzer.Split('@');
                            Nutzerauth = NutzerTeile[0];
                            Domainauth = NutzerTeile[1];
                        }
                        else
                        {
                            Nutzerauth = nutzer;
                        }
                    }


                    // Login erfolgreich? (siehe: http://msdn.microsoft.com/en-us/library/windows/desktop/aa378184.aspx)
                    //   LOGON32_LOGON_NETWORK= 2;LOGON32_PROVIDER_DEFAULT = 0
                    bool isLogin = checkLoginInput.LogonUser(Nutzerauth, Domainauth, Passwortauth, 2, 0, out tokenUser); // Domain
                    // Because the import uses SetLastError, the error code has to be read right
                    // after the call, before another native call can overwrite it.
                    int win32Fehler = Marshal.GetLastWin32Error();

                    if (!isLogin)
                    {
                        LoginInformation = null;
                        return LoginInformation;

                    }
                    else
                    {
                        // The SID string of the checked Windows account is the key the facade uses
                        // to find the user. The using block disposes the identity after that
                        // lookup.
                        WindowsIdentity wi = new WindowsIdentity(tokenUser);
                        checkLoginInput.CloseHandle(tokenUser); // WindowsIdentity hält ein eigenes Duplikat

                        // Benutzerinformationen einloggen
                        if (wi != null)
                        {
                            using (wi)
                                LoginInformation = SBF.LoginWithNTSID(wi.User.Value.ToString(), false);

                        }


                        // If Windows accepts the password but the SID lookup gives null, this
                        // falls through to the final return, which yields null.
                        if (LoginInformation != null)
                        {
                            return LoginInformation;

                        }

                    }
                }
               
            }
            catch (Exception ex)
            {
                EvroLor.Utils.Data.BL.AppLogManager.Error(ex, EvroLor.Utils.LogAppModul.Client);

                LoginInformation = null;
                return LoginInformation;
            }
            return LoginInformation;
        }
    }
}

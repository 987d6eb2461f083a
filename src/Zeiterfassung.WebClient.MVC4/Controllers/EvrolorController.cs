/*
 * Base controller that keeps a user's login state in the ASP.NET session and helper view data for
 * the start page. After a successful login, InitSession must run first: it completes the LoginInfo
 * and stores it, together with the business facade, under the session keys. IsLoggedIn and
 * getLogInf then read that entry back. ClearSession removes it again. StatusInfosTimes turns a
 * user's attendance status into the texts, colours, button labels and start link a view shows, and
 * treats a check older than the auto-checkout threshold as absent.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Profile;
using System.Web.UI;
using Evrolor.Zeiterfassung.Data;
using Evrolor.Zeiterfassung.Logic;

using Zeiterfassung.WCF;

namespace Zeiterfassung.WebClient.MVC4.Controllers
{
    public abstract class EvrolorController : Controller
    {
        /// <summary>
        /// Session keys written by InitSession and read back by getLogInf and IsLoggedIn, so
        /// readers and writer must use the same names.
        /// </summary>
        protected const string SKEY_FACADE = "facade";
        protected const string SKEY_LOGIN_INFO = "loginInfo";
        protected const string SKEY_ERROR_MSG = "EvrolorErrorMsg";
        protected static int SKEY_PROJ_TYPES;


        public ActionResult RedirectToRoot()
        {
            return RedirectToAction("Login", "Account");
        }

        public ActionResult RedirectToLogout()
        {
            
            return RedirectToAction("LogOff", "Account");
        }

        /// <summary>
        /// Returns null when nothing is stored under the login key, or when the stored object is
        /// not a LoginInfo.
        /// </summary>
        public LoginInfo getLogInf()
        {
            return Session[SKEY_LOGIN_INFO] as LoginInfo;
        }

        protected bool IsLoggedIn()
        {
            LoginInfo loginInfo = Session[SKEY_LOGIN_INFO] as LoginInfo;
            if (loginInfo == null)
                return false;
            // Both a logged user and a matching session ID are needed; a LoginInfo whose SessionID
            // was recorded under another session ID fails here.
            return loginInfo.LoggedUser != null && Session.SessionID.Equals(loginInfo.SessionID);
        }

        /// <summary>
        /// Removes every session entry, including the facade and login info, so IsLoggedIn returns
        /// false afterwards.
        /// </summary>
        protected void ClearSession()
        {
            Session.Clear();
        }

        protected void InitSession(SingletonBusinessFacade businessFacade, LoginInfo loginInfo)
        {
            string res = "";

            /* Bei der Abfrage von UM-Globalenparameter im Logik-Projekt wird ein Fehler verursacht. 
             * Die Frage hier ist, ob die Applikation überhaupt Buchung mit Ort darstellt. Davon ist
             * der Erfolg von Login abhängig (siehe LoginInfo...IsMasterApplication) */
            try
            {
                // Any exception is swallowed, so res keeps its initial value, which is not "0".
                res = SingletonBusinessFacade.Instance.GetUM4GlobalParameter("IS_ENTRY_ALWAYS_REQUEST");
            }
            catch
            {
                ;
            }

            // Only the exact value "0" leaves MasterApplication as the caller set it; "1" or a
            // failed lookup sets it to false.
            if (res != "0")
                loginInfo.MasterApplication = false;


            // Recorded so IsLoggedIn can later compare it with the current session.
            loginInfo.SessionID = Session.SessionID;
            // Resolves the server's own machine name, not the client's, and packs its first IPv4
            // address into a long; a host with only IPv6 addresses yields no match.
            long addre = System.Net.Dns.GetHostEntry(Server.MachineName).AddressList.FirstOrDefault(ip => ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).Address;// Aktuell nur IPV4

            loginInfo.SourceIPData = addre;
            loginInfo.SourceApplicationInfo = ServerInfo.ApplicationInfoDescription;

            Session.Add(SKEY_FACADE, businessFacade);
            Session.Add(SKEY_LOGIN_INFO, loginInfo);

        }
    }

    #region StatusInformationen
    /// <summary>
    /// Every field is filled in the constructor and read directly by views.
    /// </summary>
    public class StatusInfosTimes
    {
        public string userName;
        public string statusInfoText;
        public string color;
        public string classStatus;
        public string btnStatus;
        public string startLink;
        public bool atWork;
        /// <summary>
        /// The constructor never sets this, so it stays empty.
        /// </summary>
        public string isPause = "";

        /// <summary>
        /// Example with a threshold of 10 hours: at work with a last check 11 hours ago gives
        /// "Abwesend" and the NotAtWork link; a check 2 hours ago gives "Anwesend", "Weiter" and
        /// the AtWork link; not at work always gives "Abwesend".
        /// </summary>
        public StatusInfosTimes(LoginInfo loginInfo, UserStatus us, TimeSpan autoCheckOutThreshold)
        {
            User user = loginInfo.LoggedUser;
            //Mitarbeiter-Namen eintragen
            userName = user.FullName;

            //Status checken 
            if (us.AtWork)
            {
                atWork = true;

                //Zeitprüfung für den AutoCheckout
                if (DateTimeOffset.Now - us.LastCheck.TimeStamp > autoCheckOutThreshold)
                {
                    atWork = false;

                    color = "#700000";
                    statusInfoText = "Abwesend";
                    classStatus = "btn-kommen";
                    btnStatus = "Kommen";

                    // Builds the URL from HttpContext.Current, so the constructor only works while
                    // a request is being handled.
                    startLink = new UrlHelper(System.Web.HttpContext.Current.Request.RequestContext).Action("NotAtWork", "Start");
                }
                else
                {
                    color = "#005400";
                    statusInfoText = "Anwesend";
                    classStatus = "btn-gehen";
                    btnStatus = "Weiter";

                    startLink = new UrlHelper(System.Web.HttpContext.Current.Request.RequestContext).Action("AtWork", "Start");
                }
            }

            else
            {
                color = "#700000";
                statusInfoText = "Abwesend";
                classStatus = "btn-kommen";
                btnStatus = "Kommen";

                startLink = new UrlHelper(System.Web.HttpContext.Current.Request.RequestContext).Action("NotAtWork", "Start");
            }
        }
    }
    #endregion
}

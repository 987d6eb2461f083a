/*
 * Exposes the time-tracking terminal's WCF operations: logins, stamping actions, offline
 * synchronisation and lookup calls. Each login variant authenticates through the shared
 * SingletonBusinessFacade, then InitSession stores the facade and the resulting LoginInfo in the
 * ASP.NET session under two keys. Most later operations read those two session values back and
 * return null, false or nothing when either is missing, so a login has to come first within the
 * same session. Facade failures become WebFaultException<ErrorData>, with HTTP 401 for login
 * failures and HTTP 200 for time-tracking state errors. LogOut clears the session, which puts the
 * service back into its not-logged-in behaviour.
 */
using Evrolor.Common;
using Evrolor.Zeiterfassung.Data;
using Evrolor.Zeiterfassung.Data.Exceptions;
using Evrolor.Zeiterfassung.Data.ServiceErrors;
using Evrolor.Zeiterfassung.Logic;
using EvroLor.Utils;
using EvroLor.Utils.Data;
using EvroLor.Utils.Data.BL;
using EvroLor.Utils.Data.DAL;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Web;
using System.Web.Security;
using Zeiterfassung.WCF;
using Zeiterfassung.WebClient.MVC4.Models;

namespace Zeiterfassung.WebClient.MVC4.TerminalService
{
    /// <summary>
    /// ASP.NET compatibility mode is required because every session-bound operation goes through
    /// HttpContext.Current and its Session, which WCF only provides when this mode is on.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    public class WCFTerminalService : IWCFTerminalService
    {
        /// <summary>
        /// Session keys shared by InitSession, which writes them, and the two session properties
        /// below, which read them. Changing one value without the other makes every later call
        /// behave as if no one were logged in.
        /// </summary>
        const string SKEY_FACADE = "facade";
        const string SKEY_LOGIN_INFO = "loginInfo";

        /// <summary>
        /// Completes a successful login by filling in the session-related fields of loginInfo and
        /// then storing both it and the facade in the session. The source IP is the first IPv4
        /// address resolved for this server's own machine name, not the caller's address, converted
        /// to a long through IPAddress.Address. All login methods call this only after the facade
        /// call has returned without an exception.
        /// </summary>
        void InitSession(SingletonBusinessFacade businessFacade, LoginInfo loginInfo)
        {
            loginInfo.SessionID = HttpContext.Current.Session.SessionID;
            long sourceIP = Dns.GetHostEntry(HttpContext.Current.Server.MachineName)
                               .AddressList.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork).Address;

            loginInfo.SourceIPData = sourceIP;
            loginInfo.SourceApplicationInfo = ServerInfo.ApplicationInfoDescription;

            // Both values are stored as a pair; the guard checks in the other operations treat the
            // session as logged in only when both of them can be read back.
            HttpContext.Current.Session[SKEY_FACADE] = businessFacade;
            HttpContext.Current.Session[SKEY_LOGIN_INFO] = loginInfo;
        }

        /// <summary>
        /// Returns null when the session holds no login info under its key, which is the "not
        /// logged in" signal tested by most operations.
        /// </summary>
        private LoginInfo SessionLoginInfo { 
            get { return HttpContext.Current.Session[SKEY_LOGIN_INFO] as LoginInfo; }
        }

        /// <summary>
        /// The facade is read back through the AbstractBusinessFacade type. If nothing is stored,
        /// or the stored object is not of that type, this yields null.
        /// </summary>
        private AbstractBusinessFacade SessionBusinessFacade {
            get { return HttpContext.Current.Session[SKEY_FACADE] as AbstractBusinessFacade; }
        }

        #region IWcfTerminal Member

        /// <summary>
        /// Takes the connection string from the UM4_DataConnectionString configuration entry; a
        /// missing entry makes the indexer return null, so the .ConnectionString access throws
        /// during construction.
        /// </summary>
        public WCFTerminalService()
        {
            // Context.ConnectionString is then copied onto the singleton facade by several methods
            // before they use it. Some login methods read the same configuration entry directly
            // instead.
            Context.ConnectionString = ConfigurationManager.ConnectionStrings["UM4_DataConnectionString"].ConnectionString;
        }

        string IWCFTerminalService.HelloWorld()
        {
            AppLogManager.Info("Hello World", LogAppModul.General);
            return "Hello World";
        }

        /// <summary>
        /// Compares the client's version with the server's supported range, in this order:
        /// unparseable, below minimum, above the API version, otherwise Ok. For example, with a
        /// minimum of 1.2 and an API version of 1.5, "1.3" gives Ok, "1.1" gives
        /// TargetVersionTooOld, "2.0" gives TargetVersionTooNew, and "abc" gives
        /// InvalidVersionString.
        /// </summary>
        VersionCheckResult IWCFTerminalService.CheckVersionSupport(string targetVersionString)
        {
            AppLogManager.Info("CheckVersionSupport " + targetVersionString, LogAppModul.General);
            Version targetVersion;
            // Version.TryParse needs at least major and minor parts, so a bare "3" is reported as
            // an invalid string rather than compared.
            if (!Version.TryParse(targetVersionString, out targetVersion))
                return VersionCheckResult.InvalidVersionString;
            if (targetVersion < ServerInfo.MinimumTargetVersion)
                return VersionCheckResult.TargetVersionTooOld;
            if (ServerInfo.WCFApiVersion < targetVersion)
                return VersionCheckResult.TargetVersionTooNew;
            return VersionCheckResult.Ok;
        }

        public Version GetServerVersion()
        {
            return ServerInfo.ServerVersion;
        }

        public bool TestConnection()
        {
            return true;
        }

        /// <summary>
        /// Builds the user list a terminal keeps for offline use. It proceeds only when a session
        /// exists and the logged-in user's ID is 0; otherwise it returns null. Each active user
        /// gets identity and card data plus, when the admin login succeeded, the booking type and
        /// time of their last stamp, so the terminal knows each user's state while offline.
        /// </summary>
        public List<DataIsOff> GetDataForOff()
        {
            if (SessionLoginInfo == null || SessionBusinessFacade == null || SessionLoginInfo.LoggedUser.ID != 0L)
                return null;
            List<DataIsOff> result = new List<DataIsOff>();
            // This uses the process-wide singleton, not the facade stored in the session, and
            // points it at the configured connection string first.
            SingletonBusinessFacade facade = SingletonBusinessFacade.Instance;
            facade.ConnectionString = Context.ConnectionString;
            bool adminLoggedIn = false;
            // An unknown-user failure here is only logged. The list is still returned, but without
            // last-stamp data, because adminLoggedIn stays false.
            try
            {
                facade.LoginAdmin(facade.GetUM4Password(0L));
                adminLoggedIn = true;
            }
            catch (UnknownUserException ex)
            {
                AppLogManager.Error(ex, LogAppModul.General);
            }

            // A user counts as active when the current moment lies between the entry date and the
            // retirement date, both ends inclusive.
            List<LoginUser> activeUsers = facade.GetLoginUsersForZE().FindAll(user =>
                user.EntryDate <= DateTime.Now && user.retirementDate >= DateTime.Now);

            foreach (LoginUser user in activeUsers)
            {
                DataIsOff data = new DataIsOff();
                data.UserId = user.UserId;
                data.SurName = user.Surname;
                data.FirstName = user.Firstname;
                data.LoginName = user.LoginName;
                data.Pass = user.LoginPassword;
                data.isoCardId = user.ISOCardId;
                if (adminLoggedIn)
                {
                    TimeTableEntry lastStamp = facade.GetLastStampOfUser(user.UserId, null);
                    // A user with no stamp at all is reported as having left two days ago, so the
                    // terminal treats them as checked out.
                    if (lastStamp == null)
                    {
                        data.BuchungTyp = BuchungTyp.Gehen;
                        data.TimeStamp = DateTimeOffset.Now.AddDays(-2d);
                    }
                    else
                    {
                        data.TimeStamp = lastStamp.TimeStamp;
                        // Type ID 0 maps to Kommen/Gehen and type ID 1 to PauseStart/PauseEnd,
                        // chosen by IsStart; this is the same mapping RunOffLineBuchung uses in
                        // reverse. Any other type ID keeps the timestamp but leaves BuchungTyp at
                        // its default.
                        if (lastStamp.Type.ID == 0)
                            data.BuchungTyp = lastStamp.IsStart ? BuchungTyp.Kommen : BuchungTyp.Gehen;
                        else if (lastStamp.Type.ID == 1)
                            data.BuchungTyp = lastStamp.IsStart ? BuchungTyp.PauseStart : BuchungTyp.PauseEnd;
                    }
                }
                result.Add(data);
            }
            return result;
        }

        public DateTimeOffset GetServerTime()
        {
            return DateTimeUtil.GetCurrentTime();
        }

        /// <summary>
        /// Returns whatever login info the session currently holds, or null when nobody has logged
        /// in.
        /// </summary>
        LoginInfo IWCFTerminalService.GetSessionInfo()
        {
            AppLogManager.Info("GetSessionInfo ", LogAppModul.General);
            return SessionLoginInfo;
        }

        /// <summary>
        /// Authenticates with the admin password and opens a session. Unknown user and wrong
        /// password become HTTP 401 faults carrying the matching error code. Any other exception
        /// from the facade propagates unchanged, and in every failure case no session is written.
        /// </summary>
        LoginInfo IWCFTerminalService.LoginAdmin(string password)
        {
            AppLogManager.Info("LoginAdmin...", LogAppModul.General);
            AppLogManager.Info("LoginAdmin CheckConnection Ok", LogAppModul.General);
            SingletonBusinessFacade facade = SingletonBusinessFacade.Instance;
            facade.ConnectionString = Context.ConnectionString;
            LoginInfo loginInfo = null;
            try
            {
                loginInfo = facade.LoginAdmin(password);
            }
            catch (UnknownUserException ex)
            {
                AppLogManager.Error(ex, LogAppModul.General);
                throw new WebFaultException<ErrorData>(new ErrorData(ErrorCodes.UnknownUser, ex.Message, ex.Message), HttpStatusCode.Unauthorized);
            }
            catch (WrongPasswordException ex)
            {
                AppLogManager.Error(ex, LogAppModul.General);
                throw new WebFaultException<ErrorData>(new ErrorData(ErrorCodes.WrongPassword, ex.Message, ex.Message), HttpStatusCode.Unauthorized);
            }
            InitSession(facade, loginInfo);
            // The value is returned through the session property, so the caller receives the
            // object InitSession just stored.
            return SessionLoginInfo;
        }

        /// <summary>
        /// Tries a name/password login first and, if that fails for any reason, retries the same
        /// credentials against Active Directory and logs in by the account's NT SID. Only when both
        /// attempts fail is a 401 fault thrown, and it carries the error from the first attempt,
        /// not the directory failure.
        /// </summary>
        UserStatus IWCFTerminalService.LoginWeb(ManualLoginCredentials namepassword)
        {
            string message = "Terminal login: '" + namepassword.Name.ToStringOrDefault() + "'";
            AppLogManager.Info(message, LogAppModul.Terminal);
            message = "Terminal login, CheckConnection Ok";
            AppLogManager.Info(message, LogAppModul.Terminal);
            SingletonBusinessFacade facade = SingletonBusinessFacade.Instance;
            facade.ConnectionString = Context.ConnectionString;
            LoginInfo loginInfo = null;
            // ErrorCodes.None marks the first attempt as successful; each catch block below
            // replaces it, which sends control to the directory fallback.
            ErrorData error = new ErrorData(ErrorCodes.None, "", "");
            try
            {
                loginInfo = facade.LoginManual(namepassword, true);
            }
            catch (UnknownUserException ex)
            {
                message = "Terminal login error";
                AppLogManager.Important(message, LogAppModul.Terminal);
                error = new ErrorData(ErrorCodes.UnknownUser, ex.Message, ex.Message);
            }
            catch (WrongPasswordException ex)
            {
                message = "Terminal login error. WrongPasswor.";
                AppLogManager.Important(message, LogAppModul.Terminal);
                error = new ErrorData(ErrorCodes.WrongPassword, ex.Message, ex.Message);
            }
            catch (Exception ex)
            {
                message = "Terminal login error. Windows message: " + ex.Message;
                AppLogManager.Error(ex, message, LogAppModul.Terminal);
                error = new ErrorData(ErrorCodes.UnknownError, ex.Message, ex.Message);
            }

            // On success the method returns immediately and the directory fallback is never tried.
            if (error.Code == ErrorCodes.None)
            {
                InitSession(facade, loginInfo);
                message = "Terminal login: '" + namepassword.Name.ToStringOrDefault() + "', successful";
                AppLogManager.Info(message, LogAppModul.Terminal);
                return SessionBusinessFacade.GetCurrentStatus(SessionLoginInfo);
            }

            try
            {
                WindowsIdentity identity = ActiveDirectoryUtil.PerformAdLogin(namepassword.Name, namepassword.Password);
                // A null identity counts as a failed directory login. The fault thrown here is
                // caught by the catch block below and replaced by an equivalent fault carrying the
                // same error, after the NTSID error has been logged.
                if (identity == null)
                    throw new WebFaultException<ErrorData>(error, HttpStatusCode.Unauthorized);
                // The Windows identity is disposed as soon as its SID string has been handed to
                // the facade; only the SID is used afterwards.
                using (identity)
                    loginInfo = facade.LoginWithNTSID(identity.User.Value.ToString(), true);
                InitSession(facade, loginInfo);
                message = "Terminal login: '" + namepassword.Name + "' is logged with NTSID";
                AppLogManager.Info(message, LogAppModul.Terminal);
            }
            catch (Exception ex)
            {
                message = "Terminal login: NTSID error.";
                AppLogManager.Error(ex, message, LogAppModul.Terminal);
                throw new WebFaultException<ErrorData>(error, HttpStatusCode.Unauthorized);
            }
            return SessionBusinessFacade.GetCurrentStatus(SessionLoginInfo);
        }

        /// <summary>
        /// Logs in by ID and password. It has the same failure handling as LoginAdmin, and returns
        /// the user's current status from the newly stored session facade instead of the login
        /// info.
        /// </summary>
        UserStatus IWCFTerminalService.LoginDirect(DirectLoginCredentials idpassword)
        {
            AppLogManager.Info(string.Format("LoginDirect {0}", idpassword.ID), LogAppModul.General);
            SingletonBusinessFacade facade = SingletonBusinessFacade.Instance;
            facade.ConnectionString = ConfigurationManager.ConnectionStrings["UM4_DataConnectionString"].ConnectionString;
            LoginInfo loginInfo = null;
            try
            {
                loginInfo = facade.LoginDirect(idpassword, true);
            }
            catch (UnknownUserException ex)
            {
                AppLogManager.Error(ex, LogAppModul.General);
                throw new WebFaultException<ErrorData>(new ErrorData(ErrorCodes.UnknownUser, ex.Message, ex.Message), HttpStatusCode.Unauthorized);
            }
            catch (WrongPasswordException ex)
            {
                AppLogManager.Error(ex, LogAppModul.General);
                throw new WebFaultException<ErrorData>(new ErrorData(ErrorCodes.WrongPassword, ex.Message, ex.Message), HttpStatusCode.Unauthorized);
            }
            InitSession(facade, loginInfo);
            return SessionBusinessFacade.GetCurrentStatus(SessionLoginInfo);
        }

        /// <summary>
        /// Name/password login without the directory fallback used by LoginWeb. Unknown user and
        /// wrong password become 401 faults, and any other exception propagates.
        /// </summary>
        UserStatus IWCFTerminalService.LoginManual(ManualLoginCredentials namepassword)
        {
            AppLogManager.Info(string.Format("LoginManual {0}", namepassword), LogAppModul.General);
            SingletonBusinessFacade facade = SingletonBusinessFacade.Instance;
            facade.ConnectionString = ConfigurationManager.ConnectionStrings["UM4_DataConnectionString"].ConnectionString;
            LoginInfo loginInfo = null;
            try
            {
                loginInfo = facade.LoginManual(namepassword, true);
            }
            catch (UnknownUserException ex)
            {
                AppLogManager.Error(ex, LogAppModul.General);
                throw new WebFaultException<ErrorData>(new ErrorData(ErrorCodes.UnknownUser, ex.Message, ex.Message), HttpStatusCode.Unauthorized);
            }
            catch (WrongPasswordException ex)
            {
                AppLogManager.Error(ex, LogAppModul.General);
                throw new WebFaultException<ErrorData>(new ErrorData(ErrorCodes.WrongPassword, ex.Message, ex.Message), HttpStatusCode.Unauthorized);
            }
            InitSession(facade, loginInfo);
            return SessionBusinessFacade.GetCurrentStatus(SessionLoginInfo);
        }

        /// <summary>
        /// Logs in by ISO card number. A rejected card gets its own WrongISOCard error code but,
        /// unlike the other two failures, is not logged before the 401 fault is thrown.
        /// </summary>
        UserStatus IWCFTerminalService.LoginISOCard(long isoCardId)
        {
            AppLogManager.Info(string.Format("LoginCardId {0}", isoCardId), LogAppModul.General);
            SingletonBusinessFacade facade = SingletonBusinessFacade.Instance;
            facade.ConnectionString = ConfigurationManager.ConnectionStrings["UM4_DataConnectionString"].ConnectionString;
            LoginInfo loginInfo = null;
            try
            {
                loginInfo = facade.LoginWithISOCard(isoCardId, true);
            }
            catch (UnknownUserException ex)
            {
                AppLogManager.Error(ex, LogAppModul.General);
                throw new WebFaultException<ErrorData>(new ErrorData(ErrorCodes.UnknownUser, ex.Message, ex.Message), HttpStatusCode.Unauthorized);
            }
            catch (WrongPasswordException ex)
            {
                AppLogManager.Error(ex, LogAppModul.General);
                throw new WebFaultException<ErrorData>(new ErrorData(ErrorCodes.WrongPassword, ex.Message, ex.Message), HttpStatusCode.Unauthorized);
            }
            catch (WrongISOCardException ex)
            {
                throw new WebFaultException<ErrorData>(new ErrorData(ErrorCodes.WrongISOCard, ex.Message, ex.Message), HttpStatusCode.Unauthorized);
            }
            InitSession(facade, loginInfo);
            return SessionBusinessFacade.GetCurrentStatus(SessionLoginInfo);
        }

        /// <summary>
        /// Same flow as LoginManual, but the credentials object is built from two plain string
        /// parameters.
        /// </summary>
        UserStatus IWCFTerminalService.LoginManualTest(string name, string password)
        {
            AppLogManager.Info("LoginManualTest " + name, LogAppModul.General);
            SingletonBusinessFacade facade = SingletonBusinessFacade.Instance;
            facade.ConnectionString = ConfigurationManager.ConnectionStrings["UM4_DataConnectionString"].ConnectionString;
            LoginInfo loginInfo = null;
            try
            {
                loginInfo = facade.LoginManual(new ManualLoginCredentials { Name = name, Password = password }, true);
            }
            catch (UnknownUserException ex)
            {
                AppLogManager.Error(ex, LogAppModul.General);
                throw new WebFaultException<ErrorData>(new ErrorData(ErrorCodes.UnknownUser, ex.Message, ex.Message), HttpStatusCode.Unauthorized);
            }
            catch (WrongPasswordException ex)
            {
                AppLogManager.Error(ex, LogAppModul.General);
                throw new WebFaultException<ErrorData>(new ErrorData(ErrorCodes.WrongPassword, ex.Message, ex.Message), HttpStatusCode.Unauthorized);
            }
            InitSession(facade, loginInfo);
            return SessionBusinessFacade.GetCurrentStatus(SessionLoginInfo);
        }

        /// <summary>
        /// Ends the terminal session. The instance manager is only told to log off when a facade is
        /// stored, but the forms sign-out and the session clear always run. Clearing removes both
        /// session keys, so every guarded operation afterwards returns null or false until the next
        /// login.
        /// </summary>
        void IWCFTerminalService.LogOut()
        {
            AppLogManager.Info("LogOut", LogAppModul.General);
            if (SessionBusinessFacade != null)
                ZEWebClientInstanceManager.LogOff();
            FormsAuthentication.SignOut();
            HttpContext.Current.Session.Clear();
        }

        /// <summary>
        /// Returns null when no one is logged in; otherwise returns the stored facade's status for
        /// the stored login.
        /// </summary>
        UserStatus IWCFTerminalService.GetCurrentStatus()
        {
            AppLogManager.Info("GetCurrentStatus 1", LogAppModul.General);
            if (SessionLoginInfo == null || SessionBusinessFacade == null)
                return null;
            AppLogManager.Info("GetCurrentStatus 2", LogAppModul.General);
            return SessionBusinessFacade.GetCurrentStatus(SessionLoginInfo);
        }

        /// <summary>
        /// Replays bookings recorded while the terminal was offline, in list order. Each entry runs
        /// in two independent steps: saving the stamp, then applying the net-time (NettoZeit)
        /// rules. Only a failure in the first step makes the result false. Failures in the second
        /// step are logged but do not change the return value. Without a session, or with a null
        /// list, nothing is replayed and false is returned.
        /// </summary>
        bool IWCFTerminalService.RunOffLineBuchung(List<DataOffBuchung> offLineBuchungs)
        {
            AppLogManager.Info("RunOffLineBuchung", LogAppModul.General);
            if (SessionLoginInfo == null || SessionBusinessFacade == null || offLineBuchungs == null)
                return false;

            // index counts entries from 1, so isLast becomes true only when the final entry is
            // reached. For example, with three entries isLast is false, false, then true, and that
            // value is passed to SetManualTimeStamp.
            int index = 0;
            bool isLast = false;
            bool alleGespeichert = true;
            foreach (DataOffBuchung buchung in offLineBuchungs)
            {
                index++;
                // Every booking gets its own LoginInfo stamped with the booking's time and the
                // user named in the booking. Source and application data are copied from the
                // terminal's session, and fromOffLine is set, so the session login itself is never
                // altered.
                LoginInfo loginInfo = new LoginInfo();
                long? timeStampId = null;
                try
                {
                    loginInfo.TimeStamp = buchung.TimeStamp;
                    loginInfo.SourceIPData = SessionLoginInfo.SourceIPData;
                    loginInfo.SourceApplicationInfo = SessionLoginInfo.SourceApplicationInfo;
                    loginInfo.MasterApplication = SessionLoginInfo.MasterApplication;
                    loginInfo.fromOffLine = true;
                    loginInfo.LoggedUser = SessionBusinessFacade.GetUserByID(buchung.UserId, false, false, false, false, true);
                    if (index == offLineBuchungs.Count)
                        isLast = true;

                    TimeTableEntryRequest request = new TimeTableEntryRequest();
                    request.UserID = buchung.UserId;
                    request.TimeStamp = buchung.TimeStamp;
                    request.Comment = buchung.Comment;
                    request.IsPending = false;
                    // The booking type is translated into an IsStart flag plus type ID 0 (work) or
                    // 1 (pause). A value outside these four cases leaves both fields unset by this
                    // switch.
                    switch (buchung.buchungTyp)
                    {
                        case BuchungTyp.Kommen:
                            AppLogManager.Info("Kommen.FromOffline", LogAppModul.General);
                            request.IsStart = true;
                            request.TypeID = 0;
                            break;
                        case BuchungTyp.Gehen:
                            AppLogManager.Info("Gehen.FromOffline", LogAppModul.General);
                            request.IsStart = false;
                            request.TypeID = 0;
                            break;
                        case BuchungTyp.PauseStart:
                            AppLogManager.Info("PauseStart.FromOffline", LogAppModul.General);
                            request.IsStart = true;
                            request.TypeID = 1;
                            break;
                        case BuchungTyp.PauseEnd:
                            AppLogManager.Info("PauseEnd.FromOffline", LogAppModul.General);
                            request.IsStart = false;
                            request.TypeID = 1;
                            break;
                    }
                    // The returned ID of the new stamp is kept so the net-time correction below
                    // can refer to the same entry.
                    timeStampId = SessionBusinessFacade.SetManualTimeStamp(loginInfo, request, "", isLast);
                }
                catch (Exception ex)
                {
                    string format = "fehler bei SetManualTimeStamp. UserId:{0}, BuchnungTyp:{1}, TimeStamp:{2}. Windows messge: ";
                    AppLogManager.Error(ex, string.Format(format, buchung.UserId, buchung.buchungTyp.ToString(), buchung.TimeStamp.DateTime.ToString("G")), LogAppModul.General);
                    alleGespeichert = false;
                    // Skipping to the next booking here means no net-time rules run for a stamp
                    // that was never saved.
                    continue;
                }

                try
                {
                    // Applies the net-time rules that match the booking type, using the stamp ID
                    // saved above.
                    switch (buchung.buchungTyp)
                    {
                        case BuchungTyp.Kommen:
                            // An arrival is only fed into the net-time calculation when it does
                            // not fall after the defined net time. Otherwise it is only logged as
                            // rejected, with a localized message when both the start and the end
                            // of the net time are known.
                            if (!NettoZeitKorrektur.IstTimeStampNachNettoZeit(loginInfo.LoggedUser, buchung.TimeStamp))
                            {
                                NettoZeitKorrektur.IsCalculateToNettoZeit(loginInfo, NettoZeitKorrekturTyp.Kommen, timeStampId);
                            }
                            else
                            {
                                KeyValuePair<DateTimeOffset?, DateTimeOffset?> nettoZeit = NettoZeitKorrektur.GetNettoZeit_VonBis(loginInfo.LoggedUser, buchung.TimeStamp);
                                string msg = "Abgelehnt! NettoZeit (bis) ist definiert.";
                                if (nettoZeit.Key.HasValue && nettoZeit.Value.HasValue)
                                    msg = DataLocalizer.Instance.LocalizeNettoZeitMessage(nettoZeit.Key.Value, nettoZeit.Value.Value);
                                AppLogManager.Info(msg, LogAppModul.General);
                            }
                            break;
                        case BuchungTyp.Gehen:
                            // A departure is always passed to the net-time calculation.
                            NettoZeitKorrektur.IsCalculateToNettoZeit(loginInfo, NettoZeitKorrekturTyp.Gehen, timeStampId);
                            break;
                        case BuchungTyp.PauseStart:
                            // A pause start before the net time is only logged as rejected. In
                            // this case the calculation is not called, and the stamp saved above
                            // remains.
                            if (NettoZeitKorrektur.IstTimeStampVorNettoZeit(loginInfo.LoggedUser, buchung.TimeStamp))
                            {
                                KeyValuePair<DateTimeOffset?, DateTimeOffset?> nettoZeit = NettoZeitKorrektur.GetNettoZeit_VonBis(loginInfo.LoggedUser, buchung.TimeStamp);
                                string msg;
                                if (nettoZeit.Key.HasValue && nettoZeit.Value.HasValue)
                                    msg = DataLocalizer.Instance.LocalizeNettoZeitMessage(nettoZeit.Key.Value, nettoZeit.Value.Value);
                                else
                                    msg = "Abgelehnt! NettoZeit (von) ist definiert.";
                                AppLogManager.Important(msg, LogAppModul.General);
                            }
                            break;
                        case BuchungTyp.PauseEnd:
                            // A pause end clears the user's paused state in the facade.
                            SessionBusinessFacade.ClearPausedState(loginInfo.LoggedUser);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    string format = "fehler bei NettoZeit. UserId:{0}, BuchnungTyp:{1}, TimeStamp:{2}. Windows messge: ";
                    AppLogManager.Error(ex, string.Format(format, buchung.UserId, buchung.buchungTyp.ToString(), buchung.TimeStamp.DateTime.ToString("G")), LogAppModul.General);
                }
            }
            return alleGespeichert;
        }

        /// <summary>
        /// Starts the work day for the logged-in user, or does nothing without a session. A state
        /// error from the facade is rethrown as a fault with ErrorCodes.None and HTTP status 200,
        /// so the caller sees the message in the ErrorData body, not an error status. The other
        /// stamping operations below handle errors the same way.
        /// </summary>
        void IWCFTerminalService.StartWorkDay()
        {
            AppLogManager.Info("StartWorkDay", LogAppModul.General);
            if (SessionLoginInfo == null || SessionBusinessFacade == null)
                return;
            try
            {
                SessionBusinessFacade.StartWorkDay(SessionLoginInfo);
            }
            catch (TimeTrackingStateException ex)
            {
                AppLogManager.Error(ex, LogAppModul.General);
                throw new WebFaultException<ErrorData>(new ErrorData(ErrorCodes.None, ex.Message, ex.Message), HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Ends the work day for the session user; same guard and error mapping as StartWorkDay.
        /// </summary>
        void IWCFTerminalService.EndWorkDay()
        {
            AppLogManager.Info("EndWorkDay", LogAppModul.General);
            if (SessionLoginInfo == null || SessionBusinessFacade == null)
                return;
            try
            {
                SessionBusinessFacade.EndWorkDay(SessionLoginInfo);
            }
            catch (TimeTrackingStateException ex)
            {
                AppLogManager.Error(ex, LogAppModul.General);
                throw new WebFaultException<ErrorData>(new ErrorData(ErrorCodes.None, ex.Message, ex.Message), HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Starts a pause for the session user; same guard and error mapping as StartWorkDay.
        /// </summary>
        void IWCFTerminalService.StartPause()
        {
            AppLogManager.Info("StartPause 1", LogAppModul.General);
            if (SessionLoginInfo == null || SessionBusinessFacade == null)
                return;
            try
            {
                SessionBusinessFacade.StartPause(SessionLoginInfo);
                AppLogManager.Info("StartPause 2", LogAppModul.General);
            }
            catch (TimeTrackingStateException ex)
            {
                AppLogManager.Error(ex, "StartPause 3", LogAppModul.General);
                throw new WebFaultException<ErrorData>(new ErrorData(ErrorCodes.None, ex.Message, ex.Message), HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Ends the pause for the session user; same guard and error mapping as StartWorkDay.
        /// </summary>
        void IWCFTerminalService.EndPause()
        {
            AppLogManager.Info("EndPause", LogAppModul.General);
            if (SessionLoginInfo == null || SessionBusinessFacade == null)
                return;
            try
            {
                SessionBusinessFacade.EndPause(SessionLoginInfo);
            }
            catch (TimeTrackingStateException ex)
            {
                AppLogManager.Error(ex, LogAppModul.General);
                throw new WebFaultException<ErrorData>(new ErrorData(ErrorCodes.None, ex.Message, ex.Message), HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Starts a stamp of the given type with no project and customer ID 0, through the same
        /// facade call that StartProjectTimeStamp uses.
        /// </summary>
        void IWCFTerminalService.SetStartTimeStamp(TimeTableType timeStampType)
        {
            AppLogManager.Info("SetStartTimeStamp", LogAppModul.General);
            if (SessionLoginInfo == null || SessionBusinessFacade == null)
                return;
            try
            {
                SessionBusinessFacade.StartProjectTimeStamp(SessionLoginInfo, timeStampType, null, 0L);
            }
            catch (TimeTrackingStateException ex)
            {
                AppLogManager.Error(ex, LogAppModul.General);
                throw new WebFaultException<ErrorData>(new ErrorData(ErrorCodes.None, ex.Message, ex.Message), HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Starts a stamp bound to the given project and customer. The guard and the 200-status
        /// error mapping are the same as in the other stamping calls.
        /// </summary>
        void IWCFTerminalService.StartProjectTimeStamp(TimeTableType timeStampType, TimeTableProject project, long kundeID)
        {
            AppLogManager.Info("StartProjectTimeStamp", LogAppModul.General);
            if (SessionLoginInfo == null || SessionBusinessFacade == null)
                return;
            try
            {
                SessionBusinessFacade.StartProjectTimeStamp(SessionLoginInfo, timeStampType, project, kundeID);
            }
            catch (TimeTrackingStateException ex)
            {
                AppLogManager.Error(ex, LogAppModul.General);
                throw new WebFaultException<ErrorData>(new ErrorData(ErrorCodes.None, ex.Message, ex.Message), HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Ends the running project stamp. The success line is logged only after the facade call
        /// returns without throwing.
        /// </summary>
        void IWCFTerminalService.EndProjectTimeStamp()
        {
            AppLogManager.Info("EndProjectTimeStamp", LogAppModul.General);
            if (SessionLoginInfo == null || SessionBusinessFacade == null)
                return;
            try
            {
                SessionBusinessFacade.EndProjectTimeStamp(SessionLoginInfo);
                AppLogManager.Info("Terminal: Buchung 'Project Stop' von " + SessionLoginInfo.LoggedUser.FullName + "; Successful", LogAppModul.General);
            }
            catch (TimeTrackingStateException ex)
            {
                AppLogManager.Error(ex, LogAppModul.General);
                throw new WebFaultException<ErrorData>(new ErrorData(ErrorCodes.None, ex.Message, ex.Message), HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Returns the customer list from the session facade (called with true), or null when
        /// nobody is logged in.
        /// </summary>
        List<Kunde> IWCFTerminalService.GetAvailableKunden()
        {
            AppLogManager.Info("Terminal: GetAvailableKunden", LogAppModul.General);
            if (SessionLoginInfo == null || SessionBusinessFacade == null)
                return null;
            return SessionBusinessFacade.ErmittleKunden(true);
        }

        /// <summary>
        /// Returns the projects for the given customer (null is passed as the second argument),
        /// copied into a list; null when nobody is logged in.
        /// </summary>
        List<TimeTableProject> IWCFTerminalService.GetAvailableProjects(Kunde kunde)
        {
            AppLogManager.Info("GetAvailableProjects", LogAppModul.General);
            if (SessionLoginInfo == null || SessionBusinessFacade == null)
                return null;
            return SessionBusinessFacade.GetTimeProjectsUser(kunde, null).ToList();
        }

        /// <summary>
        /// The customer ID is converted to ulong before the lookup, and the result is copied into a
        /// list; null when nobody is logged in.
        /// </summary>
        List<TimeTableType> IWCFTerminalService.GetAvailableTimeTypes(Kunde kunde)
        {
            AppLogManager.Info("GetAvailableTimeTypes", LogAppModul.General);
            if (SessionLoginInfo == null || SessionBusinessFacade == null)
                return null;
            return SessionBusinessFacade.GetTimeTypesUser((ulong)kunde.ID).ToList();
        }

        /// <summary>
        /// Adds the comment to the given stamp through the session facade; without a session the
        /// call silently does nothing.
        /// </summary>
        public void AddCommentToTimeStamp(long timeStampID, string comment)
        {
            AppLogManager.Info("AddCommentToTimeStamp", LogAppModul.General);
            if (SessionLoginInfo == null || SessionBusinessFacade == null)
                return;
            SessionBusinessFacade.AddCommentToTimeStamp(SessionLoginInfo, timeStampID, comment);
        }

        /// <summary>
        /// Returns the facade's maximum working time, for a full day by default. Null means either
        /// no session or no value from the facade.
        /// </summary>
        public TimeSpan? GetAutoCheckOutThreshold(bool isFullDay = true)
        {
            AppLogManager.Info("GetAutoCheckOutThreshold", LogAppModul.General);
            if (SessionLoginInfo == null || SessionBusinessFacade == null)
                return null;
            return SessionBusinessFacade.GetMaxArbeitZeit(isFullDay);
        }

        /// <summary>
        /// Fetches account statistics for the logged-in user. The daily-times dictionary and the
        /// error flag are filled by reference but then discarded, so only the returned stats reach
        /// the caller.
        /// </summary>
        public UserAccountStats GetCurrentUserAccountStats()
        {
            AppLogManager.Info("GetCurrentUserAccountStats", LogAppModul.General);
            if (SessionLoginInfo == null || SessionBusinessFacade == null)
                return null;
            Dictionary<DateTime, TimeSpan> dailyTimes = new Dictionary<DateTime, TimeSpan>();
            bool hasErrors = false;
            return SessionBusinessFacade.GetCurrentUserAccountStats(SessionLoginInfo.LoggedUser, ref dailyTimes, ref hasErrors);
        }

        #endregion
    }

}

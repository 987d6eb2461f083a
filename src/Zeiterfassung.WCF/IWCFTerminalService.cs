/*
 * Declares the REST contract of the time-tracking terminals on WCF web HTTP. Read-only calls
 * without parameter objects are GET with JSON responses. Logins, bookings and calls that take
 * objects are POST with a wrapped JSON body whose members are named after the method parameters.
 * Booking and account calls carry no user argument at all. Logins that return UserStatus hand back
 * the stamp state together with the login.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using Evrolor.Zeiterfassung.Data;

namespace Zeiterfassung.WCF
{
    /// <summary>
    /// REST-Schnittstelle der Zeiterfassungsterminals (JSON, Parameter im Body nach Namen)
    /// </summary>
    [ServiceContract]
    public interface IWCFTerminalService
    {
        #region Server
        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        string HelloWorld();

        /// <summary>
        /// As a GET parameter, targetVersionString travels in the query string, not in a body.
        /// </summary>
        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        VersionCheckResult CheckVersionSupport(string targetVersionString);

        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        Version GetServerVersion();

        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        bool TestConnection();

        /// <summary>
        /// Returns the server's time together with its offset.
        /// </summary>
        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        DateTimeOffset GetServerTime();

        /// <summary>
        /// Returns a list of DataIsOff items, while offline bookings are sent back through
        /// RunOffLineBuchung.
        /// </summary>
        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        List<DataIsOff> GetDataForOff();
        #endregion

        #region Anmeldung
        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        LoginInfo GetSessionInfo();

        /// <summary>
        /// With the wrapped body style, the JSON body is an object with one member per parameter,
        /// here a single member named password.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        LoginInfo LoginAdmin(string password);

        /// <summary>
        /// The body member is named namepassword and holds a ManualLoginCredentials object with
        /// Name and Password.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        UserStatus LoginWeb(ManualLoginCredentials namepassword);

        /// <summary>
        /// The body member idpassword holds the ID and Password of a DirectLoginCredentials object.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        UserStatus LoginDirect(DirectLoginCredentials idpassword);

        [OperationContract, WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        UserStatus LoginManual(ManualLoginCredentials namepassword);

        /// <summary>
        /// isoCardId arrives as a JSON number inside the wrapped body.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        UserStatus LoginISOCard(long isoCardId);

        /// <summary>
        /// Unlike LoginManual, name and password arrive as two separate body members.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        UserStatus LoginManualTest(string name, string password);

        /// <summary>
        /// LogOut is declared as POST even without parameters, so a plain GET on its address does
        /// not match.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void LogOut();
        #endregion

        #region Buchungen
        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        UserStatus GetCurrentStatus();

        /// <summary>
        /// The list arrives in the body member offLineBuchungs, and the whole upload is answered
        /// with one bool.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool RunOffLineBuchung(List<DataOffBuchung> offLineBuchungs);

        [OperationContract, WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void StartWorkDay();

        [OperationContract, WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void EndWorkDay();

        [OperationContract, WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void StartPause();

        [OperationContract, WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void EndPause();

        /// <summary>
        /// Takes only a booking type, and the object is bound from its JSON members by property
        /// name.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void SetStartTimeStamp(TimeTableType timeStampType);

        /// <summary>
        /// Takes the type, project and customer ID as three body members, where
        /// StartProjectTimeStamp takes only the type.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void StartProjectTimeStamp(TimeTableType timeStampType, TimeTableProject project, long kundeID);

        [OperationContract, WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void EndProjectTimeStamp();

        [OperationContract, WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void AddCommentToTimeStamp(long timeStampID, string comment);
        #endregion

        #region Stammdaten und Konto
        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        List<Kunde> GetAvailableKunden();

        /// <summary>
        /// GetAvailableProjects and GetAvailableTimeTypes are POST because they take a whole Kunde
        /// object, which a query string cannot carry.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<TimeTableProject> GetAvailableProjects(Kunde kunde);

        [OperationContract, WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<TimeTableType> GetAvailableTimeTypes(Kunde kunde);

        /// <summary>
        /// isFullDay is read from the query string, and the result is a nullable TimeSpan.
        /// </summary>
        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        TimeSpan? GetAutoCheckOutThreshold(bool isFullDay = true);

        /// <summary>
        /// Takes no arguments and returns only the three UserAccountStats figures.
        /// </summary>
        [OperationContract, WebGet(ResponseFormat = WebMessageFormat.Json)]
        UserAccountStats GetCurrentUserAccountStats();
        #endregion
    }
}

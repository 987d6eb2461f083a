/*
 * Serves the start page of a web time-tracking client and the actions behind its buttons: starting
 * and ending the work day, pauses, projects and activity types, each with an optional comment. The
 * booking actions first check the login, then read the login info and business facade from the
 * session. They ask the facade for the user's current status and book through the facade only when
 * that status allows it, then redirect back to Main. Main turns the status into ViewBag values for
 * its view. getKunden, getProjects and getTypes return raw HTML list fragments that feed the
 * customer, project and type pickers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using System.Web.Security;
using Zeiterfassung.WebClient.MVC4.Models;
using Evrolor.Zeiterfassung.Data;
using Evrolor.Zeiterfassung.Logic;
using System.Reflection;
using EvroLor.Utils.Data.Tools;
using EvroLor.Utils.Logic;
using EvroLor.Utils.Data.BL;
using Evrolor.Zeiterfassung.Data.DataBase;
using EvroLor.Utils;

namespace Zeiterfassung.WebClient.MVC4.Controllers
{
    /// <summary>
    /// Controller for the main booking page; IsLoggedIn, RedirectToRoot and the SKEY_ session keys
    /// are not declared here and come from EvrolorController, and every booking action relies on
    /// the facade and LoginInfo already stored in the session under those keys.
    /// </summary>
    public class StartController : EvrolorController
    {
        //
        // GET: /Start/


        /// <summary>
        /// TestView
        /// </summary>
        /// <returns></returns>
        public ActionResult StartTest()
        {
            // Renders the StartTest view with no model or ViewBag data.
            return View();
        }

        /// <summary>
        /// Leitet den angemeldeten MA zur Hauptseite weiter
        /// </summary>
        /// <returns></returns>
        public ActionResult AtWork()
        {
            // AtWork books nothing: a logged-in user is sent on to Main, which re-reads the status
            // itself, and anyone else goes to the root.
            if (IsLoggedIn())
            {
                return RedirectToAction("Main", "Start");
            }
            else
            {
                return RedirectToRoot();
            }
        }

        /// <summary>
        /// Startet den Arbeitstag des Mitarbeiters
        /// </summary>
        /// <returns></returns>
        public ActionResult NotAtWork()
        {
            if (IsLoggedIn())
            {
                try
                {
                    // The facade and login info come from the session, so a session without them
                    // makes the cast yield null and the call below throws into the catch.
                    var SBF = (Session[SKEY_FACADE] as SingletonBusinessFacade);
                    LoginInfo li = (Session[SKEY_LOGIN_INFO] as LoginInfo);
                    // Books the start of the work day for the user in li; Main then finds AtWork
                    // set and shows the page instead of redirecting to Times.
                    SBF.StartWorkDay(li);
                }
                catch (Exception ex)
                {
                    // On failure the message is logged and also kept under SKEY_ERROR_MSG, so the
                    // page reached after RedirectToRoot can show it.
                    AppLogManager.Error(ex);
                    Session.Add(SKEY_ERROR_MSG, ex.Message);
                    return RedirectToRoot();
                }
                // Main takes no parameters, so setPause only becomes a query-string value
                // (setPause=False) on the redirect URL.
                return RedirectToAction("Main", "Start", new { setPause = false });
            }
            else
            {
                return RedirectToRoot();
            }
        }

        
        /// <summary>
        /// Returns the Current Status of the User
        /// </summary>
        /// <returns></returns>
        public ActionResult Main()
        {
            // temporär zur Messung der Main()
            EvroLor.Utils.Data.Tools.StopUhr stopUhr = new EvroLor.Utils.Data.Tools.StopUhr();
            // Starts a StopUhr timing measurement for this request.
            stopUhr.StartWatch();

            // Default instance so sim is never null before the status has been loaded.
            StatusInfosMain sim = new StatusInfosMain();

            // Retrieve current status of User
            UserStatus UserStatus = null;
            // LI and SBF are read before the login check; if the session lacks them they are null,
            // and the calls further down throw into the inner catch.
            LoginInfo LI = Session[SKEY_LOGIN_INFO] as LoginInfo;

            SingletonBusinessFacade SBF = (SingletonBusinessFacade)Session[SKEY_FACADE];

            try
            {
                // simple Client assembly version
                try
                {
                    // The running assembly's version is shown in the view; any failure while
                    // reading it leaves an empty string rather than aborting the page.
                    ViewBag.AppVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
                catch
                {
                    ViewBag.AppVersion = "";
                }

                // Users who are not logged in are sent to Account/Login instead of to the root
                // used by the other actions.
                if (IsLoggedIn())
                {
                    // initialize ViewBag Parameter
                    ViewBag.CommentArt = "Pause";
                    // Fallback texts for the status panel, used if sim does not supply its own
                    // values.
                    ViewBag.RunningProject = "Kein Projekt";
                    ViewBag.InType = "Keine Tätigkeit";

                    try
                    {
                        // The status drives everything below; if it or LastCheck is null, the next
                        // lines throw into the catch that redirects to the root.
                        UserStatus = SBF.GetCurrentStatus(LI);

                        // Maximum working time, compared against the age of the last recorded
                        // status.
                        TimeSpan maxArbeitsZeit = SBF.GetMaxArbeitZeit(true);

                        // prüfe, ob der letzte aufgezeichnete Status einen Differenzzeitraum gross genug zur aktuellen Systemzeit hat
                        bool isTimeCorrectionOver = ((DateTimeOffset.Now - UserStatus.LastCheck.TimeStamp) > maxArbeitsZeit);

                        // checke letzten Status und prüfe ob Tag beendet werden muss, weil seit der letzten Buchung die Arbeitszeit überschritten wurde
                        if (!UserStatus.AtWork | isTimeCorrectionOver)
                        {
                            // bei {'UserStatus' = nicht am Tag arbeitend} bzw  {'UserStatus' = am Tag arbeitend aber Diff-Zeit abgelaufen} wird eine manuelle Tagesbuchung angeboten
                            return RedirectToAction("Index", "Times");
                        }


                        // sit is built only so that its userName can be stored in the session
                        // below.
                        StatusInfosTimes sit = new StatusInfosTimes(LI, UserStatus, maxArbeitsZeit);
                        // sim holds the precomputed display classes, links, icons and texts that
                        // are copied into the ViewBag below.
                        sim = new StatusInfosMain(UserStatus, LI);

                        // Set End Pause Button
                        ViewBag.EndPause = new System.Web.Mvc.UrlHelper(System.Web.HttpContext.Current.Request.RequestContext).Action("EndPause", "Start");

                        // Prepare the Gehen Button
                        ViewBag.GehenLink = new System.Web.Mvc.UrlHelper(System.Web.HttpContext.Current.Request.RequestContext).Action("SetGehen", "Start");

                        // Starts empty; the nested catches below append lines to it, and
                        // ErrorDisplay at the end is derived from whether anything was appended.
                        ViewBag.Fehlermeldung = "";

                        // Session.Add replaces an existing item with the same key, so each call of
                        // Main overwrites simClass and UserName.
                        Session.Add("simClass", sim);
                        Session.Add("UserName", sit.userName);

                        // zugriffsrechte: Tätigkeiten nur mit Projekten
                        if (!SBF.GetTimeProjects().Any(proj => !proj.IsEmptyProject))
                        {
                            if (!SBF.GetTimeTypes().Any(type => !type.IsCheckInOut && !type.IsPause))
                            {
                                ViewBag.ProjektTypeDisplay = "display: none;";
                            }
                        }

                        // sim's values are copied one-to-one into ViewBag keys that the view reads
                        // by name; renaming either side breaks the page silently because ViewBag
                        // is dynamic.
                        if (sim != null)
                        {
                            ViewBag.IsPause = sim.isPause;

                            ViewBag.PauseDivClass = sim.pauseDivClass;
                            ViewBag.PauseDivLink = sim.pauseDivLink;
                            ViewBag.PauseDivIcon = sim.pauseDivIcon;
                            ViewBag.PauseBeendenDisplay = sim.pauseBeendenDisplay;
                            ViewBag.PauseDisplay = sim.pauseDisplay;
                            ViewBag.KommentarDisplay = sim.kommentarDisplay;

                            //Fill Status Panel

                            ViewBag.AccountStats = sim.AccountStats;
                            ViewBag.CommentArt = sim.CommentArt;

                            ViewBag.RunningProject = sim.RunningProject;
                            ViewBag.InType = sim.InType;

                            //Fill Panel for ending Project
                            ViewBag.ProjektBeendenDisplay = sim.projektBeendenDisplay;

                            //Fill Panel for ending Type
                            ViewBag.TypeBeendenDisplay = sim.typeBeendenDisplay;

                            //Fill Panel for starting Type
                            ViewBag.ProjektTypeDisplay = sim.projektTypeDisplay;
                            ViewBag.TypeOnlyBeendenDisplay = sim.typeOnlyBeendenDisplay;

                            // Read back from the session entry written a few lines above.
                            ViewBag.userName = (string)Session["UserName"];
                        }
                        else
                        {
                            // Same ViewBag keys as the branch above, filled with empty values so
                            // that the view never reads an unset key.
                            ViewBag.IsPause = "";

                            //Fill Status Panel
                            ViewBag.PauseDivClass = "";
                            ViewBag.PauseDivLink = "";
                            ViewBag.PauseDivIcon = "";
                            ViewBag.PauseBeendenDisplay = "";
                            ViewBag.PauseDisplay = "";
                            ViewBag.KommentarDisplay = "";
                            ViewBag.AccountStats = null;
                            ViewBag.CommentArt = "";
                            ViewBag.RunningProject = "";
                            ViewBag.InType = "";

                            //Fill Panel for ending Project
                            ViewBag.ProjektBeendenDisplay = "";

                            //Fill Panel for ending Type
                            ViewBag.TypeBeendenDisplay = "";

                            //Fill Panel for starting Type
                            ViewBag.ProjektTypeDisplay = "";
                            ViewBag.TypeOnlyBeendenDisplay = "";
                            ViewBag.userName = (string)Session["UserName"];
                        }

                        //GP for Hide SkipButton
                        string hideSkipButton = SBF.GetUM4GlobalParameter("ZE_DISABLE_SKIP_SELECTION");
                        bool hideSkip = false;
                        if (!string.IsNullOrWhiteSpace(hideSkipButton) && hideSkipButton=="1")
                        {
                            hideSkip = true;
                        }
                        ViewBag.SkipDisplay = "0";
                        if (hideSkip)
                        {
                            ViewBag.SkipDisplay = "1";
                        }

                        // Selection lists start empty; the lists themselves are fetched by the
                        // page through getKunden, getProjects and getTypes.
                        ViewBag.SelectProject = "";
                        ViewBag.SelectType = "";

                        try
                        {
                            try
                            {
                                ViewBag.SelectKunden = "";
                            }
                            catch (Exception)
                            {
                                ViewBag.Fehlermeldung += "Kunden konnten nicht geladen werden.\n";
                                ViewBag.SelectKunden = "Kunden konnten nicht geladen werden";
                            }

                            try
                            {
                                ViewBag.SelectProject = "";
                            }
                            catch (Exception)
                            {
                                ViewBag.Fehlermeldung += "Projekte konnten nicht geladen werden.\n";
                            }
                            try
                            {
                                ViewBag.SelectType = "";
                            }
                            catch (Exception)
                            {
                                ViewBag.Fehlermeldung += "Tätigkeiten konnten nicht geladen werden.\n";
                            }


                            // den Text "Projekt" über der ausgewählten ProjektListe 
                            // mit dem ausrechenden Namen dynamisch setzen
                            if (UserStatus != null)
                            {
                                if (UserStatus.RunningProject != null)
                                {
                                    TimeTableProject CurRunProj = UserStatus.RunningProject;
                                    ViewBag.ProjectStatus = CurRunProj.Name;
                                }

                                if (UserStatus.InType != null)
                                {
                                    TimeTableType CurInType = UserStatus.InType;
                                    ViewBag.TypeStatus = CurInType.Name;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // Any failure in this block only adds a message, so the page is still
                            // rendered, with the error panel visible.
                            ViewBag.Fehlermeldung += "Allgemeiner Fehler beim Laden von Projekten und Tätigkeiten.\n";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors while loading the status skip the view entirely: the message goes
                        // to the session error key and the user is sent to the root.
                        Session.Add(SKEY_ERROR_MSG, ex.Message);
                        ModelState.AddModelError("", "Fehler");
                        return RedirectToRoot();
                    }

                    // ErrorDisplay is shown only if one of the catches above appended text to
                    // Fehlermeldung.
                    ViewBag.ButtonContainerDisplay = "display: block";
                    ViewBag.ErrorDisplay = string.IsNullOrEmpty(ViewBag.Fehlermeldung) ? "display: none;" : "display: block";
                    return View();
                }
                else
                {
                    return RedirectToAction("Login", "Account");
                }
            }
            catch (Exception exMain)
            {
                // Errors outside the inner try, for example in IsLoggedIn, send the user to the
                // login page with the message kept in the session.
                Session.Add(SKEY_ERROR_MSG, exMain.Message);
                return RedirectToAction("Login", "Account");
            }
        }

        /// <summary>
        /// Start Pause
        /// </summary>
        /// <returns></returns>
        public ActionResult SetPause()
        {
            if (IsLoggedIn())
            {
                try
                {
                    var SBF = (Session[SKEY_FACADE] as SingletonBusinessFacade);
                    LoginInfo li = (Session[SKEY_LOGIN_INFO] as LoginInfo);
                    // A missing InType counts as "not in a pause"; if the current type already is
                    // a pause, no second pause is started and the user is simply returned to Main.
                    if (SBF.GetCurrentStatus(li).InType?.IsPause ?? false)
                    {
                        return RedirectToAction("Main", "Start");
                    }
                    // Books the start of a pause for the user.
                    SBF.StartPause(li);                   
                }
                catch (Exception ex)
                {
                    Session.Add(SKEY_ERROR_MSG, ex.Message);
                    // On failure Main is shown again rather than the root, with the message kept
                    // under SKEY_ERROR_MSG.
                    return RedirectToAction("Main", "Start", new { setPause = false });
                }
                return RedirectToAction("Main", "Start");
            }
            else
            {
                return RedirectToRoot();
            }
        }

        /// <summary>
        /// Set Working Time Stop Stamp
        /// </summary>
        /// <returns></returns>
        public ActionResult SetGehen()
        {
            if (IsLoggedIn())
            {
                try
                {
                    var SBF = (Session[SKEY_FACADE] as SingletonBusinessFacade);
                    LoginInfo li = (Session[SKEY_LOGIN_INFO] as LoginInfo);
                    // Ending the day is booked only while the status says the user is at work;
                    // otherwise Main is shown again without any booking.
                    bool atWork = SBF.GetCurrentStatus(li).AtWork;
                    if (atWork)
                    {
                        SBF.EndWorkDay(li);

                        // After the day ends, a non-empty NettoZeitKorrektur value is reset to an
                        // empty string.
                        if (SharedDataZE.NettoZeitKorrektur.Length > 0)
                        {
                            SharedDataZE.NettoZeitKorrektur = String.Empty;
                        }
                    }
                    else
                    {
                        return RedirectToAction("Main", "Start");
                    }
                }
                catch (Exception ex)
                {
                    AppLogManager.Error(ex);
                    Session.Add(SKEY_ERROR_MSG, ex.Message);
                    return RedirectToRoot();
                }
                // After ending the day the user lands on Times/Index, where the finished day can
                // be reviewed.
                return RedirectToAction("Index", "Times", new { setPause = false });
            }
            else
            {
                return RedirectToRoot();
            }
        }

        /// <summary>
        /// End Pause
        /// </summary>
        /// <returns></returns>
        [HttpPost, AllowAnonymous]
        public ActionResult EndPause()
        {
            if (IsLoggedIn())
            {
                try
                {
                    var SBF = (Session[SKEY_FACADE] as SingletonBusinessFacade);
                    LoginInfo li = (Session[SKEY_LOGIN_INFO] as LoginInfo);

                    // Ends the pause only if the current type is a pause; a null InType compares
                    // as not true and just returns to Main.
                    if (SBF.GetCurrentStatus(li).InType?.IsPause != true)
                    {
                        return RedirectToAction("Main", "Start");
                    }

                    // Books the end of the pause.
                    SBF.EndPause(li);
                }
                catch (Exception ex)
                {
                    AppLogManager.Error(ex);
                    Session.Add(SKEY_ERROR_MSG, ex.Message);
                    return RedirectToRoot();
                }
                return RedirectToAction("Main", "Start");
            }
            else
            {
                return RedirectToRoot();
            }
        }

        ///<summary>
        ///Event Methode von Kommentar Aufruf, wird je nach dem welche Kommentar art ausgewählt wurde zu der gewünschten Methode weitergeleitet
        ///</summary>
        [HttpPost, AllowAnonymous]
        public ActionResult Main(CommentModel cm, string returnUrl)
        {
            // Dispatches the comment form by CommentArt. RedirectToAction issues a GET, so "Pause"
            // reaches the EndPause(string Name) overload, not the POST-only EndPause(), and the
            // comment travels as the Name query value. Any other value of CommentArt goes to the
            // root.
            switch (cm.CommentArt)
            {
                case "Pause":
                    return RedirectToAction("EndPause", "Start", new { Name = cm.Comment });
                case "Projekt":
                    return RedirectToAction("EndProject", "Start", new { Name = cm.Comment });
                case "Type":
                    return RedirectToAction("EndType", "Start", new { Name = cm.Comment });
                default:
                    return RedirectToRoot();
            }
        }

        /// <summary>
        /// Test view that only echoes the Name value, with null shown as an empty string.
        /// </summary>
        [AllowAnonymous]
        public ActionResult KommentTest(string Name)
        {
            // A null Name becomes an empty string before it reaches the view.
            ViewBag.komment = Name ?? "";
            return View();
        }

        /// <summary>
        /// End Pause
        /// </summary>
        /// <returns></returns>
        [AllowAnonymous]
        public ActionResult EndPause(string Name)
        {
            // Same pause check as the POST EndPause, but it also stores the comment from the
            // comment form.
            if (IsLoggedIn())
            {
                try
                {
                    String komment = Name ?? "";
                    var SBF = (Session[SKEY_FACADE] as SingletonBusinessFacade);
                    LoginInfo li = (Session[SKEY_LOGIN_INFO] as LoginInfo);
                    UserStatus status = SBF.GetCurrentStatus(li);
                    // The status is read before EndPause so that LastStamp is still the pause
                    // stamp that the comment should go to.
                    if (status.InType?.IsPause != true)
                    {
                        return RedirectToAction("Main", "Start");
                    }

                    // Whitespace-only comments are not stored; a failure while storing one aborts
                    // before the pause is ended, so the pause stays open.
                    if (!String.IsNullOrWhiteSpace(komment))
                    {
                        try
                        {
                            SBF.AddCommentToTimeStamp(li, status.LastStamp.ID, komment);
                        }
                        catch (Exception ex1)
                        {
                            AppLogManager.Error(ex1);
                            Session.Add(SKEY_ERROR_MSG, ex1.Message);
                            return RedirectToRoot();
                        }
                    }

                    // Ends the pause only after the optional comment has been attached.
                    SBF.EndPause(li);
                }
                catch (Exception ex)
                {
                    AppLogManager.Error(ex);
                    Session.Add(SKEY_ERROR_MSG, ex.Message);
                    return RedirectToRoot();
                }
                return RedirectToAction("Main", "Start");
            }
            else
            {
                return RedirectToRoot();
            }
        }


        /// <summary>
        /// Starts an TimeTableProject
        /// </summary>
        /// <returns></returns>
        [HttpPost, AllowAnonymous]
        public ActionResult StartProject(StartProject sp)
        {
            // Switches to a new project/type booking. The order matters: any open type stamp is
            // closed first, a project that is already running takes the place of the posted one,
            // the comment goes to the stamp that was current before the switch, and only then does
            // the new stamp start.
            if (IsLoggedIn())
            {
                try
                {
                    // Customer, project and type come from the posted form and may be replaced
                    // below.
                    long kndid = sp.KundenID;
                    TimeTableProject project = SingletonBusinessFacade.Instance.GetTimeProjectByID(sp.ProjectID);
                    TimeTableType type = SingletonBusinessFacade.Instance.GetTimeTypeByID(sp.TypeID);

                    LoginInfo li = (Session[SKEY_LOGIN_INFO] as LoginInfo);
                    SingletonBusinessFacade sbf = (Session[SKEY_FACADE] as SingletonBusinessFacade);

                    UserStatus us = null;
                    // The status is read once, before the stamp is ended, so us.LastStamp and
                    // us.RunningProject describe the state before this request.
                    us = (Session[SKEY_FACADE] as SingletonBusinessFacade).GetCurrentStatus(li);

                    //Ends Type and Project
                    if (us.InType != null)
                    {
                        // An open type stamp is closed before the new one starts.
                        SingletonBusinessFacade.Instance.EndProjectTimeStamp(li);
                        AppLogManager.Info("Buchung 'Type Stop' von " + li.LoggedUser.FullName + " (projekt beenden); Successful");
                    }

                    //Gets Project and Kundeid
                    if (us != null && us.RunningProject != null && us.RunningProject.ID != 0)
                    {
                        project = us.RunningProject;
                        kndid = us.CurrentKundeID;
                    }

                    // The comment is written to us.LastStamp, the stamp that was open when the
                    // status was read, which is normally the one just ended above.
                    string komment = sp.Comment_Temp ?? "";

                    try
                    {
                        //Starts an comment
                        if (!String.IsNullOrWhiteSpace(komment))
                        {
                            sbf.AddCommentToTimeStamp(li, us.LastStamp.ID, komment);
                        }
                    }
                    catch (Exception ex1)
                    {
                        AppLogManager.Error(ex1);
                        Session.Add(SKEY_ERROR_MSG, ex1.Message);
                        // If storing the comment fails, the user goes to the root without a new
                        // stamp; the previous stamp has already been ended at this point.
                        return RedirectToRoot();
                    }

                    //Starts an new TimeStamp
                    if (project != null && type != null)
                    {
                        // Starts the stamp for type, project and customer.
                        SingletonBusinessFacade.Instance.StartProjectTimeStamp(li, type, project, kndid);
                        AppLogManager.Info("Buchung 'Project Start' von " + li.LoggedUser.FullName + "; Successful");
                    }
                }
                catch (Exception ex)
                {
                    AppLogManager.Error(ex);
                    Session.Add(SKEY_ERROR_MSG, ex.Message);
                    return RedirectToRoot();
                }
                return RedirectToAction("Main", "Start");
            }
            else
            {
                return RedirectToRoot();
            }
        }

        /// <summary>
        /// Ends an TimeTableProject
        /// </summary>
        /// <returns></returns>
        [AllowAnonymous]
        public ActionResult EndProject(string Name)
        {
            // Ends the running project; without an active project nothing is booked and Main is
            // shown again.
            if (IsLoggedIn())
            {
                try
                {
                    var SBF = (Session[SKEY_FACADE] as SingletonBusinessFacade);
                    LoginInfo li = (Session[SKEY_LOGIN_INFO] as LoginInfo);

                    UserStatus status = SBF.GetCurrentStatus(li);
                    if (status.IsProjectActive)
                    {
                        // The comment is attached to the stamp that is still open before it is
                        // ended; a failure here leaves the project running.
                        string komment = Name ?? "";
                        try
                        {
                            if (!String.IsNullOrWhiteSpace(komment))
                            {
                                SBF.AddCommentToTimeStamp(li, status.LastStamp.ID, komment);
                            }
                        }
                        catch (Exception ex1)
                        {
                            AppLogManager.Error(ex1);
                            Session.Add(SKEY_ERROR_MSG, ex1.Message);
                            return RedirectToRoot();
                        }

                        // Ends the current project stamp and logs the booking.
                        SingletonBusinessFacade.Instance.EndProjectTimeStamp(li);

                        AppLogManager.Info("Buchung 'Project Stop' von " + li.LoggedUser.FullName + "; Successful");
                    }
                    else
                    {
                        return RedirectToAction("Main", "Start");
                    }
                }
                catch (Exception ex)
                {
                    AppLogManager.Error(ex);
                    Session.Add(SKEY_ERROR_MSG, ex.Message);
                    return RedirectToRoot();
                }
                return RedirectToAction("Main", "Start");
            }
            else
            {
                return RedirectToRoot();
            }
        }

        /// <summary>
        /// Ends an TimeTableType
        /// </summary>
        /// <returns></returns>
        [AllowAnonymous]
        public ActionResult EndType(string Name)
        {
            if (IsLoggedIn())
            {
                try
                {
                    var SBF = (Session[SKEY_FACADE] as SingletonBusinessFacade);
                    LoginInfo li = (Session[SKEY_LOGIN_INFO] as LoginInfo);

                    UserStatus status = SBF.GetCurrentStatus(li);
                    // While a project is active, this action does nothing and returns to Main, so
                    // that a project is only ended through EndProject.
                    if (status.IsProjectActive)
                    {
                        return RedirectToAction("Main", "Start");
                    }
                    else if (status.InType != null)
                    {
                        string komment = Name ?? "";
                        if (!String.IsNullOrWhiteSpace(komment))
                        {
                            SBF.AddCommentToTimeStamp(li, status.LastStamp.ID, komment);
                        }

                        SBF.EndProjectTimeStamp(li);
                        AppLogManager.Info("Buchung 'Type Stop' von " + li.LoggedUser.FullName + "; Successful");

                        return RedirectToAction("Main", "Start");
                    }
                    else
                    {
                        // Neither a project nor a type is running, so there is nothing to end.
                        return RedirectToAction("Main", "Start");
                    }
                }
                catch (Exception ex)
                {
                    Session.Add(SKEY_ERROR_MSG, ex.Message);
                    AppLogManager.Error(ex);
                    return RedirectToRoot();
                }
            }
            else
            {
                return RedirectToRoot();
            }
        }

        /// <summary>
        /// Starts an TimeTableType
        /// </summary>
        /// <returns></returns>
        [HttpPost, AllowAnonymous]
        public ActionResult StartType(StartType st)
        {
            if (IsLoggedIn())
            {
                try
                {
                    TimeTableType type = null;
                    // The type is looked up by exact, case-sensitive name; if several types share
                    // the name, the last one in the list wins. A null TypeName throws into the
                    // catch.
                    foreach (TimeTableType ttt in SingletonBusinessFacade.Instance.GetTimeTypes().ToList())
                    {
                        if (st.TypeName.Equals(ttt.Name))
                        {
                            type = ttt;
                        }
                    }

                    // StartType always books without a project.
                    TimeTableProject project = null;

                    LoginInfo li = (Session[SKEY_LOGIN_INFO] as LoginInfo);
                    if (type != null)
                    {
                        // Starts the type with no project and customer ID 0; an unknown name books
                        // nothing and still returns to Main.
                        SingletonBusinessFacade.Instance.StartProjectTimeStamp(li, type, project, 0L);
                    }
                }
                catch (Exception ex)
                {
                    AppLogManager.Error(ex);
                    Session.Add(SKEY_ERROR_MSG, ex.Message);
                    return RedirectToRoot();
                }

                return RedirectToAction("Main", "Start");
            }
            else
            {
                return RedirectToRoot();
            }
        }

        /// <summary>
        /// Ermittelt alle dem Mitarbeiter zugeordneten Kunden mit mindestens einem aktiven Projekt
        /// und baut eine particalview auf
        /// </summary>
        /// <returns></returns>
        [HttpGet, AllowAnonymous]
        public string getKunden()
        {
            // Returns an HTML fragment rather than a view, for the page to insert into the
            // customer list.
            try
            {
                LoginInfo li = (Session[SKEY_LOGIN_INFO] as LoginInfo);
                List<Kunde> kunden = new List<Kunde>();
                List<Kunde> alleKunden = SingletonBusinessFacade.Instance.ErmittleKunden(true);
                // The user ID is cast to ulong to match the assignment list; it is compared back
                // as Int64 against each customer's ID.
                List<ulong> mitarbZugeordKundenIDs = SingletonBusinessFacade.Instance.ErmittleMitarbeiterZugeordneteKundenID((ulong)li.LoggedUser.ID);
                string disableSkipSelection = SingletonBusinessFacade.Instance.GetUM4GlobalParameter("ZE_DISABLE_SKIP_SELECTION");

                foreach (var kunde in alleKunden)
                {
                    // Kunden hinzufügen, wenn der Mitarbeiter mit ihm 'verbunden' ist
                    if ((mitarbZugeordKundenIDs.Any(k => kunde.ID == (Int64)k)))
                    {
                        // nur Kunden mit mindestens einem aktiven Projekt
                        if (SingletonBusinessFacade.Instance.GetTimeProjectsUser(kunde).Any(proj => proj.IsEmptyProject == false && proj.IsEnabled == true))
                            kunden.Add(kunde);
                    }
                }
                // Kundenliste sortieren
                kunden = kunden.OrderBy(k => k.Bezeichnung).ToList();

                var html = "";
               
                // Running index for element IDs: the first customer gets "0_id_kunde", the second
                // "1_id_kunde", and so on; setActiveKunde receives that ID, and the customer ID
                // itself sits in the value attribute.
                int id_listItem = 0;
                foreach (var kunde in kunden)
                {

                    string style = "";

                    // Bezeichnung is concatenated into the markup as it is, so the fragment shows
                    // the text as stored.
                    html += "<a href='#' class='list-group-item' id='" + id_listItem + "_id_kunde' onclick='setActiveKunde(this.id)' value='" + kunde.ID + "' style='" + style + "'>" +  kunde.Bezeichnung + "</a>";
                    id_listItem++;
                }

                return html;
            }
            catch (Exception ex)
            {
                AppLogManager.Error(ex);
                // A failure returns the plain string "Error" instead of markup and sets the
                // isConnectionCheck session flag.
                Session.Add("isConnectionCheck", true);
                //ViewBag is only for HTML-View --> here unnecessary
                ViewBag.Fehlermeldung = "Die Verbindung zur Datenbank ist unterbrochen!";
                ViewBag.ErrorDisplay = "display: block";
                return "Error";
            }
            
        }

        /// <summary>
        /// Ermittle alle existierenden, für den eigenen Account 'aktivierten' Projekten 
        /// und baut eine partialview auf
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet, AllowAnonymous]
        public string getProjects(string id)
        {
            try
            {
                // A missing or non-numeric id leaves kunde null, since the conversion error is
                // swallowed; GetTimeProjectsUser then receives null. Example: "17" gives a Kunde
                // with ID 17, "abc" gives null.
                int i_id = 0;
                Kunde kunde = null;

                if (id != null)
                {
                    try
                    {
                        i_id = Convert.ToInt32(id);
                        kunde = new Kunde() { ID=i_id };
                    }
                    catch (Exception) { }
                }

                // Only the ID of this Kunde is set; the facade is given nothing else about the
                // customer.
                List<TimeTableProject> projects = SingletonBusinessFacade.Instance.GetTimeProjectsUser(kunde).ToList();

                var html = "";
              
                int id_listItem = 0;
                foreach (var project in projects)
                {
                    string style = "";
                    // Colours are masked to their low 24 bits and written as six hex digits.
                    // Example: 0x12FF8000 & 0xFFFFFF = 0xFF8000, giving "color: #ff8000; ".
                    // Missing colours add no style.
                    if ((project.ForeColor).HasValue)
                    {
                        style += "color: #" + (project.ForeColor.Value & 0xffffff).ToString("x6") + "; ";
                    }
                    if ((project.BackColor).HasValue)
                    {
                        style += "background-color: #" + (project.BackColor.Value & 0xffffff).ToString("x6") + "; ";
                    }

                    // Same list item layout as getKunden, with IDs "0_id_project", "1_id_project"…
                    // and setActiveProject as the click handler.
                    html += "<a href='#' class='list-group-item' id='" + id_listItem + "_id_project' onclick='setActiveProject(this.id)' value='" + project.ID + "' style='" + style + "'>" +  project.Name + "</a>";
                    id_listItem++;
                }

                return html;
            }
            catch (Exception ex)
            {
                AppLogManager.Error(ex);
                Session.Add("isConnectionCheck", true);
                //ViewBag is only for HTML-View --> here unnecessary
                ViewBag.Fehlermeldung = "Die Verbindung zur Datenbank ist unterbrochen!";
                ViewBag.ErrorDisplay = "display: block";
                // Same error contract as getKunden: the literal "Error" plus the isConnectionCheck
                // session flag.
                return "Error";
            }
        }

        /// <summary>
        /// Ermittle die dem Kunden zugeordneten Type
        /// und baut eine partialview auf
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet, AllowAnonymous]
        public string getTypes(string id = null)
        {
            try
            {
                ulong id_value;
                List<TimeTableType> types = new List<TimeTableType>();
                // Falls back to the current status when id is null, the text "null", or not a
                // valid unsigned number. Example: "-5" fails UInt64.TryParse and uses
                // status.CurrentKundeID, while "42" lists the types for customer 42.
                if (id == null || (id != null && (id.Equals("null") || !UInt64.TryParse(id, out id_value))))
                {
                    LoginInfo li = (Session[SKEY_LOGIN_INFO] as LoginInfo);
                    UserStatus status = null;
                    try
                    {
                        // Status errors are logged here and rethrown, so they reach the outer
                        // catch and give "Error".
                        status = (Session[SKEY_FACADE] as SingletonBusinessFacade).GetCurrentStatus(li);
                    }
                    catch (Exception exStatus)
                    {
                        AppLogManager.Error(exStatus);
                        throw;
                    }
                    TimeSpan maxArbeitsZeit = (Session[SKEY_FACADE] as SingletonBusinessFacade).GetMaxArbeitZeit(true);
                    StatusInfosTimes sit = new StatusInfosTimes(li, status, maxArbeitsZeit);
                    StatusInfosMain sim = new StatusInfosMain(status, li);

                    // The customer ID from the status is cast to UInt64; the types listed are
                    // those the facade returns for that customer.
                    types = SingletonBusinessFacade.Instance.GetTimeTypesActUser((UInt64)status.CurrentKundeID).ToList();
                }
                else
                {
                    // Reached only after TryParse succeeded above, so Parse here does not fail.
                    types = SingletonBusinessFacade.Instance.GetTimeTypesActUser((UInt64.Parse(id))).ToList();
                }
                

                var html = "";
                
                int id_listItem = 0;
                foreach (var type in types)
                {
                    string style = "";
                    // Same 24-bit colour masking as in getProjects.
                    if (type.ForeColor.HasValue)
                    {
                        style += "color: #" + (type.ForeColor.Value & 0xffffff).ToString("x6") + "; ";
                    }
                    if (type.BackColor.HasValue)
                    {
                        style += "background-color: #" + (type.BackColor.Value & 0xffffff).ToString("x6") + "; ";
                    }
                    // Item IDs follow the pattern "0_id_type", "1_id_type"…, and setActiveType
                    // receives them; the type ID is in the value attribute.
                    html += "<a href='#' class='list-group-item' id='" + id_listItem + "_id_type' onclick='setActiveType(this.id)' value='" + type.ID + "' style='" + style + "'>"  + type.Name + "</a>";
                    id_listItem++;
                }

                return html;
            }
            catch (Exception ex)
            {
                AppLogManager.Error(ex);
                Session.Add("isConnectionCheck", true);
                //ViewBag is only for HTML-View --> here unnecessary
                ViewBag.Fehlermeldung = "Die Verbindung zur Datenbank ist unterbrochen!";
                ViewBag.ErrorDisplay = "display: block";
                // Same error contract as the other list fragments: the literal "Error" and the
                // isConnectionCheck flag in the session.
                return "Error";
            }
        }
    }
}

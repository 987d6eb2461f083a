/*
 * An MVC controller with test pages that read time-tracking projects and activity types from the
 * business facade and pass their names, attributes and the user's current status to views through
 * ViewBag. TestProjects first sets a default text for each ViewBag value and overwrites it only
 * when the lookup behind it succeeds. StartProject compares the posted project and type names with
 * those lists and reports what it matched. The login info and the per-session facade are read from
 * Session.
 */
using Evrolor.Zeiterfassung.Data;
using Evrolor.Zeiterfassung.Logic;
using EvroLor.Utils;
using EvroLor.Utils.Data.BL;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Zeiterfassung.WebClient.MVC4.Models;

namespace Zeiterfassung.WebClient.MVC4.Controllers
{
    public class TestController : EvrolorController
    {
        //
        // GET: /Test/
        /// <summary>
        /// indexcontroller for ta projects
        /// </summary>
        /// <returns></returns>
        public ActionResult Index()
        {
            return View();
        }
        /// <summary>
        /// test Projektcontroller
        /// </summary>
        /// <param name="returnUrl"></param>
        /// <returns></returns>
        [AllowAnonymous]
        public ActionResult TestProjects(String returnUrl) {
            ViewBag.Error = "No Eerrors";
            ViewBag.ProjectStatus = "leer: kein laufendes Projekt";
            ViewBag.TypeStatus = "leer: keine laufende Tätigkeit";
            ViewBag.SelectType = "leer";
            ViewBag.SelectProject = "<select class='form-control'><option>bitte auswählen</option></select>";
            LoginInfo login = Session[SKEY_LOGIN_INFO] as LoginInfo;
            UserStatus us = null;
            try
            {
                // Each list lookup has its own try, so a failure loading projects still lets the
                // types load. A later error message replaces an earlier one in ViewBag.Error.
                try
                {
                    // Names are joined with a trailing ';'. For example, projects "A" and "B" give
                    // "A;B;". An empty list gives "", which replaces the default select markup.
                    var ttp = SingletonBusinessFacade.Instance.GetTimeProjects().ToList();
                    String s = "";
                    foreach (TimeTableProject ttpp in ttp)
                    {
                        s = s + ttpp.Name + ";";
                    }
                    ViewBag.SelectProject = s;
                }
                catch (Exception e)
                {
                    AppLogManager.Error(e, LogAppModul.Lauffaehig);
                    ViewBag.Error = e.Message;
                }
                try
                {
                    var ttp = SingletonBusinessFacade.Instance.GetTimeTypes().ToList();

                    String s = "";
                    foreach (TimeTableType ttpp in ttp)
                    {
                        s = s + ttpp.Name + ";";
                    }
                    ViewBag.SelectType = s;
                }
                catch (Exception e)
                {
                    AppLogManager.Error(e, LogAppModul.Lauffaehig);
                    ViewBag.Error = e.Message;
                }
                // The status comes from the facade stored in the session, not from the singleton
                // used above. Any exception here goes to the outer catch, which puts the full
                // e.ToString() text, stack trace included, into ViewBag.Error.
                us = ((SingletonBusinessFacade)Session[SKEY_FACADE]).GetCurrentStatus(login);
                if(us !=null)
                {
                    TimeTableProject p = us.RunningProject;
                    ViewBag.ProjectStatus = p.Name;
                    TimeTableType t = us.InType;
                    // A running project can have no activity, so TypeStatus keeps its default text
                    // in that case.
                    if (t != null)
                        ViewBag.TypeStatus = t.Name;
                }
            }
            catch (Exception e)
            {
                AppLogManager.Error(e, LogAppModul.Lauffaehig);
                ViewBag.Error = e.ToString();
            }
            return View();
        }

        [AllowAnonymous]
        [HttpPost]
        public ActionResult StartProject(ProjectStartModel psm, String returnUrl) {
            ViewBag.Projektname = psm.Projektname;
            ViewBag.Error = "Keine Fehler!";
            ViewBag.ProjectInfo = "Kein Projekt gefunden!";
            ViewBag.ProjektAttr = "Keine Attribute vorhanden";
            ViewBag.TypeInfo = "Keine Tätigkeit gefunden";
            ViewBag.TypeAttr = "Keine Attribute gefunden";
            try
            {
                TimeTableProject ttp = null;
                // The loop has no break, so if several projects have the same name, the last one
                // wins. string.Equals compares ordinally and is case-sensitive.
                foreach (TimeTableProject ttpp in SingletonBusinessFacade.Instance.GetTimeProjects().ToList())
                {
                    if (string.Equals(psm.Projektname, ttpp.Name))
                    {
                        ttp = ttpp;
                    }
                }
                if (ttp != null)
                {
                    ViewBag.ProjectInfo = "Projekt wurde gefunden.";
                    // The attributes build into one string with a newline before the ID, for
                    // example "ForeColor: X\nID: 5".
                    ViewBag.ProjektAttr = "ForeColor: " + ttp.ForeColor;
                    ViewBag.ProjektAttr += "\nID: " + ttp.ID;
                }
                TimeTableType ttt = null;
                // Types are matched the same way as projects, and the last type with an equal name
                // is kept.
                foreach (TimeTableType tttt in SingletonBusinessFacade.Instance.GetTimeTypes().ToList())
                {
                    if (string.Equals(psm.Typename, tttt.Name)) {
                        ttt = tttt;
                    }
                }
                if (ttt != null)
                {
                    ViewBag.TypeInfo = "Tätigkeit wurde gefunden.";
                    ViewBag.TypeAttr = "BackColor: " + ttt.BackColor;
                    ViewBag.TypeAttr += "\nID: " + ttt.ID;
                    
                }
                var login = Session[SKEY_LOGIN_INFO];
            }
            catch (Exception e)
            {
                // The error is logged and then rethrown, so the view is not rendered and the
                // exception goes on up the MVC pipeline.
                AppLogManager.Error(e, LogAppModul.Lauffaehig);
                ViewBag.Error = e.Message;
                throw;
            }
            
            return View();
        }
    }
}

/*
 * Serves the times page for a signed-in user. Index reads the login info and business facade from
 * session, asks the facade for the current status and maximum working time, and turns them into
 * display values in ViewBag. Users found at work are sent to the Start controller's AtWork action,
 * and anyone not logged in goes to the Account login. Failures are logged, their message is stored
 * in session, and the user is redirected, so the view renders only when no exception escapes.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Zeiterfassung.WCF;
using Evrolor.Zeiterfassung.Logic;
using EvroLor.Utils.Data.BL;
using Evrolor.Zeiterfassung.Data;
using EPOnline.Zeiterfassung.WebClient;

namespace Zeiterfassung.WebClient.MVC4.Controllers
{
    public class TimesController : EvrolorController
    {
        
        public void SetTime()
        {
        }
        public ActionResult Index()
        {            
            try
            {
                // A failed version lookup is swallowed so the page still renders, with an empty
                // version string.
                try
                {
                    ViewBag.AppVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
                catch
                {
                    ViewBag.AppVersion = "";
                }

                if (IsLoggedIn())
                {
                    LoginInfo loginInfo = Session[SKEY_LOGIN_INFO] as LoginInfo;
                    UserStatus CurrentUserStatus = null;
                    try
                    {
                        // The facade is taken from session without a check, so a missing one makes
                        // this call throw. The exception is logged and rethrown to the outer
                        // handler, which redirects to Home.
                        CurrentUserStatus = ((SingletonBusinessFacade)Session[SKEY_FACADE]).GetCurrentStatus(loginInfo);
                    }
                    catch (Exception ex)
                    {
                        AppLogManager.Error(ex);
                        throw;
                    }
                    TimeSpan maxArbeitszeit = ((SingletonBusinessFacade)Session[SKEY_FACADE]).GetMaxArbeitZeit(true);
                    var stInfTime = new StatusInfosTimes(loginInfo, CurrentUserStatus, maxArbeitszeit);
                    var viewModel = new StatusInfosMain(CurrentUserStatus, loginInfo);
                    // The at-work check runs after both status objects are built but before any
                    // status value is written to ViewBag.
                    if (stInfTime.atWork)
                    {
                        return RedirectToAction("AtWork", "Start");
                    }
                    ViewBag.userName = stInfTime.userName;                    
                    ViewBag.color = stInfTime.color;
                    ViewBag.Status = stInfTime.statusInfoText;
                    ViewBag.classStatus = stInfTime.classStatus;
                    ViewBag.btnStatus = stInfTime.btnStatus;
                    ViewBag.StartLink = stInfTime.startLink;
                    ViewBag.AccountStats = viewModel.AccountStats;
                    try
                    {
                        // Errors here redirect to the root, unlike the outer handler, which goes
                        // to Home's Index.
                        var my = new testinfos();
                        ViewBag.Testinfo1 = my.dayBalance_test; //Tagessaldo
                        ViewBag.Testinfo2 = my.daySum_test; //Tagesdauer.
                    }
                    catch (Exception ex)
                    {
                        AppLogManager.Error(ex);
                        Session.Add(SKEY_ERROR_MSG, ex.Message);
                        return RedirectToRoot();
                    }
                }
                
                else
                {
                    return RedirectToAction("Login", "Account");
                }
            }
            catch (Exception ex)
            {
                AppLogManager.Error(ex);
                Session.Add(SKEY_ERROR_MSG, ex.Message);
                return RedirectToAction("Index", "Home");
            }

            // Only a logged-in user who is not at work reaches this line.
            return View();
        }
      
    }
}

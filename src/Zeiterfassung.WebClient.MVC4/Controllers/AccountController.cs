/*
 * Handles sign-in and sign-out for the web client. It also shows, once, an error message that an
 * earlier request left in the session.
 */
using System.Web.Mvc;
using Evrolor.Zeiterfassung.Data;
using Evrolor.Zeiterfassung.Logic;
using Zeiterfassung.WebClient.MVC4.Filters;
using Zeiterfassung.WebClient.MVC4.Models;

namespace Zeiterfassung.WebClient.MVC4.Controllers
{
    [InitializeSimpleMembership]
    public class AccountController : EvrolorController
    {
        //
        // GET: /Account/Login

        [AllowAnonymous]
        public ActionResult Login()
        {
            // The pending message is read and removed before the view renders, so a reload no
            // longer shows it.
            ZeigeFehlermeldung();
            return View();
        }

        //
        // POST: /Account/Login

        [HttpPost, AllowAnonymous]
        public ActionResult Login(LoginModel model)
        {
            if (ModelState.IsValid)
            {
                // A null result means the name or password was rejected.
                LoginInfo loginInfo = new checkLoginInput(model.UserName, model.Password).holeLoginInfo();
                if (loginInfo != null)
                {
                    // Stores the login in the session through the shared facade, then redirects to
                    // the time overview.
                    InitSession(SingletonBusinessFacade.Instance, loginInfo);
                    return RedirectToAction("Index", "Times");
                }
                // The empty key attaches the error to the whole form rather than to one field.
                ModelState.AddModelError("", "Der Benutzername oder das Kennwort ist falsch.");
            }
            // Passing the model back keeps the entered user name in the form.
            return View(model);
        }

        //
        // GET: /Account/LogOff

        public ActionResult LogOff()
        {
            ClearSession();
            return RedirectToAction("Login", "Account");
        }

        /// <summary>
        /// Die Meldung, die ein Controller vor der Weiterleitung hinterlegt hat, einmal anzeigen
        /// </summary>
        private void ZeigeFehlermeldung()
        {
            // 'as string' gives null when no message is stored. Removing a missing key does
            // nothing.
            ViewBag.Fehlermeldung = Session[SKEY_ERROR_MSG] as string;
            Session.Remove(SKEY_ERROR_MSG);
        }
    }

    public class HomeController : EvrolorController
    {
        //
        // GET: /Home/

        public ActionResult Index()
        {
            // Same read-then-remove step as ZeigeFehlermeldung, so the message shows only once.
            ViewBag.Fehlermeldung = Session[SKEY_ERROR_MSG] as string;
            Session.Remove(SKEY_ERROR_MSG);
            return View();
        }
    }
}

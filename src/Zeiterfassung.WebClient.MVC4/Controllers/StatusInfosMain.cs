using Evrolor.Common;
using Evrolor.Zeiterfassung.Data;
using Evrolor.Zeiterfassung.Logic;
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using System.Web.UI;
using System.Windows;


namespace Zeiterfassung.WebClient.MVC4.Controllers
{
    /// <summary>
    /// Persistenzklasse zur Übertragung von
    /// Informationen in das ViewModel anstatt dynamischen Typs
    /// </summary>
    public class StatusInfosMain {
        public string pauseDivClass;
        public string pauseBeendenDisplay;
        public string pauseDisplay;
        public string kommentarDisplay;
        public string pauseDivIcon;
        public string pauseDivLink;
        public string isPause = "Projekt - / Tätigkeit -"; // als default
        public string gehenLink = new UrlHelper(System.Web.HttpContext.Current.Request.RequestContext).Action("SetGehen", "Start");

        public UserAccountStats AccountStats;
        public string projektBeendenDisplay;
        public string typeBeendenDisplay;
        public string projektTypeDisplay;

        // nur auf der kommentar seite relevant
        // projekt.type.pause
        public string CommentArt = "Pause"; // als pause markieren, egal ob gerade __nicht__ pausenausgestempelt ist
        public string RunningProject = "leer";
        public string InType = "leer";

        // nur bei pause relevant
        public string typeOnlyBeendenDisplay;

        public StatusInfosMain()
        {

        }

        /// <param name="us">der aktuelle UserStatus für die Buttons auf der gewählten Seite</param>
        /// <param name="loginInfo">aktuelle Login-Informationen für die Konten</param>
        public StatusInfosMain(UserStatus us, LoginInfo loginInfo)
        {

            try
            {

                Dictionary<DateTime, TimeSpan> dailyTimes = new Dictionary<DateTime, TimeSpan>();
                bool hasErrors = false;

                AccountStats = SingletonBusinessFacade.Instance.GetCurrentUserAccountStats(loginInfo.LoggedUser, ref dailyTimes, ref hasErrors);

                // Pausenklasse abhängig vom Stempelstatus zuweisen
                if (us.InType?.IsPause == true)
                {
                    SetPauseInactive();
                }
                else
                {
                    SetPauseActive();

                    if (!us.RunningProject.Name.Equals("None"))
                    {
                        RunningProject = us.RunningProject.Name;
                        if (us.InType != null)
                        {
                            InType = us.InType.Name;
                        }
                        // aufruf von SetKommentar wenn arbeit aktiv
                        kommentarDisplay = "display: block;";

                        ////////////////////////////////
                        /// kommentar seite relevante daten
                        //////////////////////////////
                        CommentArt = "Projekt";

                       
                        /////
                        /// Projektbeenden nur, wenn nicht in Pause
                        ///

                        // aufruf von SetGehen
                        projektBeendenDisplay = "display: block;";

                        // buttons entsprechen projekt-typ (protime)
                        projektTypeDisplay = "display: none;";

                        // Display Typ Beenden Pause nicht
                        typeBeendenDisplay = "display: block;";

                        // Statusinformation der Seite
                        isPause = "Projekt: " + us.RunningProject.Name + " / Tätigkeit: " + us.InType?.Name;

                        typeOnlyBeendenDisplay = "display: none;";

                    }
                    else
                    {
                        typeBeendenDisplay = "display: none;";
                        projektBeendenDisplay = "display: none;";
                        projektTypeDisplay = "display: block;";
                        kommentarDisplay = "display: none;";
                        typeOnlyBeendenDisplay = "display: none;";

                       
                        if (us.InType != null)
                        {
                            InType = us.InType.Name;

                            ////////////////////////////////
                            /// kommentar seite relevante daten
                            //////////////////////////////
                            CommentArt = "Type";


                            // buttons entsprechen projekt-typ (protime)
                            projektTypeDisplay = "display: none;";

                            // Statusinformation der Seite
                            isPause = "Projekt: - / Tätigkeit: " + us.InType.Name;

                            // aufruf von SetKommentar wenn arbeit aktiv
                            kommentarDisplay = "display: block;";

                            // Display Typ Beenden Pause nicht
                            typeOnlyBeendenDisplay = "display: block;";
                        }
                    }
                }
               
            }
            catch (Exception ex)
            {
                EvroLor.Utils.Data.BL.AppLogManager.Error(ex, EvroLor.Utils.LogAppModul.Client);

                SetPauseActive();
            }
            finally
            {
                if (AccountStats == null)
                {
                    AccountStats = new UserAccountStats();
                }
            }
        }

        private void SetPauseInactive()
        {
            //Pausenbutton ohne Link
            pauseDivClass = "btn pause-btn-inaktiv";

            // nur pause beenden
            // wechsel nach stempel/beenden seite
            pauseBeendenDisplay = "display: block;";

            // eingabefeld für kommentar anzeigen wenn pause deaktiviert zum
            // beenden
            kommentarDisplay = "display: block;";

            // verstecke den button zum pausenstart
            pauseDisplay = "display: none;";

            // Funktion: Coffee ohne Link
            pauseDivIcon = "fa fa-coffee fa-2x";
            pauseDivLink = "#";

            // Statustext der Seite ist
            isPause = "Pause";

            //////////////////////////////////////////
            // Seite kommentar relevant
            /////////////////////////////////
            CommentArt = "Pause";

            // projektbeenden komplett aus
            projektBeendenDisplay = "display: none;";
            typeBeendenDisplay = "display: none;";
            // da pause aktiv ist, kann es keine "nur-typ-taeitgkeit" geben
            projektTypeDisplay = "display: none;";

            typeOnlyBeendenDisplay = "display: none;";

        }

        private void SetPauseActive()
        {
            //Pausenbutton mit OnClick, Link und Icon Uhr
            pauseDivClass = "btn pause-btn-aktiv";

            // keine Anzeige wenn pause aktiv, steht auf kommentar
            pauseBeendenDisplay = "display: none;";

            // verstecke den button zum pausenstart
            pauseDisplay = "display: block;";

            // Funktion: Stempeln auf Pause mit Uhr
            pauseDivIcon = "fa fa-clock-o fa-2x";
            pauseDivLink = new UrlHelper(System.Web.HttpContext.Current.Request.RequestContext).Action("SetPause", "Start");
        }
        #region dyanmische Eigenschaften



        private object GetValue(DependencyProperty dayBalanceProperty)
        {
            try
            {
                DependencyObject dependObj = new DependencyObject();
                return dependObj.GetValue(dayBalanceProperty);
            }
            catch (Exception ex)
            {
                EvroLor.Utils.Data.BL.AppLogManager.Error(ex, EvroLor.Utils.LogAppModul.Client);

                return "Fehler: " + ex.Message;
            }
        }
        #endregion
    }


    /// <summary>
    /// nur zum debuggen
    /// </summary>
    public class testinfos
    {
        public string daySum_test;
        public string dayBalance_test;

        public testinfos()
        {
            DateTimeOffset test = DateTimeOffset.Now;
            TimeSpan test2 = new TimeSpan(33);
            test.Add(test2);

            DateTimeOffset test3 = DateTimeOffset.Now;
            TimeSpan test4 = new TimeSpan(55);
            test3.Add(test4);


            #region debugging für Time-Tracking Data
            TimeTableDay test5 = new TimeTableDay();
            test5.Date = test;

            UpdateTimeTrackingDataDisplayProperties(test5);

            #endregion debugging für Time-Tracking data

        }
        #region debugging für Time-Tracking Data
        private void UpdateTimeTrackingDataDisplayProperties(TimeTableDay todayWorkTimeData)
        {
            string dayTest = TimeSpanUtil.ToHourMinuteString(todayWorkTimeData.UserDisplayPlannedWorkTime);
            daySum_test = dayTest;


            string balanceTest = TimeSpanUtil.ToHourMinuteString(todayWorkTimeData.ActualWorkTimeSum);
            dayBalance_test = balanceTest;


           
        }
        #endregion debugging für Time-Tracking Data

    }
}

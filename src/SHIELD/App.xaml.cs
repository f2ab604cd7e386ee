/*
 * Sets up and tears down application-wide services. Startup calls DB_Helper.getInstance, passes
 * its DB_NAME to AppSettings.LockDb, starts the scheduled jobs and subscribes to network-list
 * notifications. A failure in any of these is only logged, so Login still opens. Exit unsubscribes
 * and then stops the scheduler.
 */
using FluentScheduler;
using PELRARA;
using SHIELD.Helpers;
using System;
using System.Windows;

namespace SHIELD
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        AppNetworkListUser networkListUser;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                DB_Helper.getInstance();
                AppSettings.LockDb(DB_Helper.DB_NAME);
                JobManager.Initialize(new ScheduleSetup());
                networkListUser = new AppNetworkListUser();
                networkListUser.AdviseforNetworklistManager();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }

            // Login shows itself, or opens a dashboard and closes, by its own logic.
            new Login();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            try
            {
                // networkListUser stays null when startup threw before creating it, so this check
                // avoids a NullReferenceException on exit.
                if (networkListUser != null)
                    networkListUser.UnAdviseforNetworklistManager();
                JobManager.Stop();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }
    }
}

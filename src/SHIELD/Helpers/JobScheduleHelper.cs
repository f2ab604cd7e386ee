/*
 * Defines an hourly FluentScheduler job and the registry that schedules it. Each run queues onto
 * the WPF dispatcher the same three batches of SyncData calls that the connectivity handler
 * queues.
 */
using FluentScheduler;
using System;

namespace SHIELD.Helpers
{
    public class MyJob : IJob
    {
        public void Execute()
        {
            try
            {
                // Execute runs on a scheduler thread, so the work is handed to the UI dispatcher.
                // BeginInvoke returns at once, so the catch sees only queuing failures, such as
                // Application.Current being null.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        SyncData.GetServerMacAddressUpdateStatus();

                        SyncData.GetPlayerParameters();

                        SyncData.GetLiveStreamDetailsForPlayer();

                        SyncData.GetScreenCaptureApps();
                    }));

                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        SyncData.fnCheckStudentDeviceLicenseStatus();
                    }));

                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        SyncData o = new SyncData();
                        o.fnUploadData();
                        o.fnDownloadData();
                    }));
            }
            catch (Exception)
            { }
            finally
            {
                
            }
         
        }
    }

    public class ScheduleSetup : Registry
    {
        public ScheduleSetup()
        {
            // Registers MyJob to repeat at one-hour intervals.
            Schedule<MyJob>().ToRunEvery(1).Hours();
        }
    }

}

/*
 * Creates the Windows Network List Manager COM object, subscribes itself to its connectivity
 * events through a COM connection point, and queues server synchronization work on the WPF
 * dispatcher whenever the reported connectivity includes IPv4 or IPv6 internet access.
 * AdviseforNetworklistManager must run after construction before ConnectivityChanged can be called
 * back. UnAdviseforNetworklistManager ends the subscription with the cookie that Advise saved. The
 * IPv4 and IPv6 flags are tested separately, so a change reporting both queues the same three
 * batches of SyncData calls twice. Exceptions raised while subscribing, unsubscribing or queuing
 * are caught and discarded.
 */
using NETWORKLIST;
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace SHIELD.Helpers
{
    public class AppNetworkListUser : INetworkListManagerEvents
    {
        /// <summary>
        /// Connection point found in AdviseforNetworklistManager and reused by
        /// UnAdviseforNetworklistManager; it stays null until FindConnectionPoint succeeds.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_icp;
        /// <summary>
        /// Cookie returned by Advise that identifies this subscription; it stays 0 until Advise
        /// succeeds.
        /// </summary>
        private int m_cookie = 0;
        private NETWORKLIST.INetworkListManager m_nlm;

        public AppNetworkListUser()
        {
            // The GUID of the interop NetworkListManager class type is its CLSID, so
            // GetTypeFromCLSID plus CreateInstance creates the COM object, which is then cast to
            // its interface.
            m_nlm = (NETWORKLIST.INetworkListManager)Activator.CreateInstance(Marshal.GetTypeFromCLSID(typeof(NETWORKLIST.NetworkListManager).GUID));
        }

        public NETWORKLIST.INetworkListManager NLM { get { return m_nlm; } }

        /// <summary>
        /// Called through the INetworkListManagerEvents sink. newConnectivity is a flag set, so
        /// HasFlag checks each internet bit on its own.
        /// </summary>
        public void ConnectivityChanged(NETWORKLIST.NLM_CONNECTIVITY newConnectivity)
        {
            try
            {
                if (newConnectivity.HasFlag(NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_INTERNET))
                {
                    // BeginInvoke only queues the action on the UI thread and returns, so the
                    // batches run later in the order queued. Exceptions thrown inside them are not
                    // seen by this try block.
                    Application.Current.Dispatcher.BeginInvoke(
                          new Action(() =>
                          {
                              SyncData.GetServerMacAddressUpdateStatus();
                              SyncData.GetPlayerParameters();
                              SyncData.GetLiveStreamDetailsForPlayer();
                              SyncData.GetScreenCaptureApps();
                          }));

                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            SyncData.fnCheckStudentDeviceLicenseStatus();
                        }));

                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            // Each batch creates its own SyncData instance, and it uploads before
                            // it downloads.
                            SyncData o = new SyncData();
                            o.fnUploadData();
                            o.fnDownloadData();
                        }));
                }
                if (newConnectivity.HasFlag(NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV6_INTERNET))
                {
                    Application.Current.Dispatcher.BeginInvoke(
                         new Action(() =>
                         {
                             SyncData.GetServerMacAddressUpdateStatus();
                             SyncData.GetPlayerParameters();
                             SyncData.GetLiveStreamDetailsForPlayer();
                             SyncData.GetScreenCaptureApps();
                         }));

                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            SyncData.fnCheckStudentDeviceLicenseStatus();
                        }));

                    Application.Current.Dispatcher.BeginInvoke(
                       new Action(() =>
                       {
                           SyncData o = new SyncData();
                           o.fnUploadData();
                           o.fnDownloadData();
                       }));

                }
            }
            catch (Exception)
            {

            }
        }
         
        public void AdviseforNetworklistManager()
        {
           
        try
        {
            // Casting the COM object to IConnectionPointContainer queries it for that interface.
            // FindConnectionPoint with the events interface GUID returns the matching connection
            // point.
            System.Runtime.InteropServices.ComTypes.IConnectionPointContainer cpc = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)m_nlm;
            Guid g = (typeof(NETWORKLIST.INetworkListManagerEvents)).GUID;
                cpc.FindConnectionPoint(ref g, out m_icp);
                // Registers this object as the event sink. The cookie is kept for Unadvise.
                m_icp.Advise(this, out m_cookie);
            }  
            catch (Exception)
            {

            }

        }


        public void UnAdviseforNetworklistManager()
        {

            try
            {
                // If Advise never succeeded, m_icp is null and the resulting
                // NullReferenceException is caught and discarded.
                m_icp.Unadvise(m_cookie);
            }
            catch (Exception)
            {

            }

        }
    }
}

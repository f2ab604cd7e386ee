using System;
using System.Windows;

namespace PELRARA
{
    /// <summary>
    /// Interaction logic for LivePlayer.xaml: opens a live class in a web browser control, through
    /// its player page when the event names one (the live URL goes to it as "url", as the dashboard
    /// passes it to its player), else the live URL itself.
    /// </summary>
    public partial class LivePlayer : Window
    {
        public LivePlayer(string liveUrl, string playerUrl)
        {
            InitializeComponent();
            try
            {
                if (string.IsNullOrWhiteSpace(playerUrl))
                    wbLivePlayer.Navigate(liveUrl);
                else
                    wbLivePlayer.Navigate(playerUrl + (playerUrl.Contains("?") ? "&" : "?") + "url=" + Uri.EscapeDataString(liveUrl ?? ""));
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }
    }
}

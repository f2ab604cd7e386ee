using System;
using System.Windows;

namespace PELRARA
{
    /// <summary>
    /// Interaction logic for OnlinePlayer.xaml: opens the given URL in a web browser control.
    /// </summary>
    public partial class OnlinePlayer : Window
    {
        public OnlinePlayer(string url)
        {
            InitializeComponent();
            try
            {
                wbPlayer.Navigate(url);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }
    }
}

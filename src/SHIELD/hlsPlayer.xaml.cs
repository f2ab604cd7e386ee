using System;
using System.Windows;

namespace SHIELD
{
    /// <summary>
    /// Interaction logic for hlsPlayer.xaml
    /// </summary>
    public partial class hlsPlayer : Window
    {
        /// <summary>
        /// Opens the player page with its parameters ("fileUrl=...&amp;ac=...") as the query string.
        /// </summary>
        public hlsPlayer(string playerUrl, string queryParams)
        {
            InitializeComponent();
            browser.Navigate(new Uri(playerUrl + "?" + queryParams));
        }
    }
}

/*
 * Lets the user view and change the server address: the constructor fills the IP and port boxes
 * from the settings stored through DB_Helper, and OK trims and checks the input, stores it and
 * closes. Cancel closes without storing anything.
 */
using SHIELD.Helpers;
using System;
using System.Windows;

namespace PELRARA
{
    /// <summary>
    /// Interaction logic for ServerSettingsWindow.xaml: shows the current server address and stores a new one on OK.
    /// </summary>
    public partial class ServerSettingsWindow : Window
    {
        public ServerSettingsWindow()
        {
            InitializeComponent();
            ServerSettings settings = DB_Helper.getInstance().getServerSettings();
            // With no stored settings, both boxes are left as they are.
            if (settings != null)
            {
                txtIP.Text = settings.getIP();
                txtPort.Text = settings.getPort().ToString();
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int port;
                // An empty IP or a port that is not a whole number, such as "80a", keeps the
                // window open with an error; any int, including 0, passes.
                if (txtIP.Text.Trim() == "" || !int.TryParse(txtPort.Text.Trim(), out port))
                {
                    Utils.ErrorDialog("Invalid", "Please enter the IP address and a numeric port.");
                    return;
                }

                DB_Helper.getInstance().setServerSettings(txtIP.Text.Trim(), port);
                Close();
            }
            catch (Exception ex)
            {
                // If storing fails, the error is only logged and the window stays open.
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

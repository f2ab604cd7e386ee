/*
 * Sends the trimmed login id to the server's ForgotPassword web method and shows the message the
 * server answers with. The window closes only when the reply's Status is "true".
 */
using SHIELD.Helpers;
using System;
using System.Collections.Generic;
using System.Windows;

namespace PELRARA
{
    /// <summary>
    /// Interaction logic for ForgotPassword.xaml: asks the server to handle a forgotten password and shows its answer.
    /// Login shows itself again when this window closes.
    /// </summary>
    public partial class ForgotPassword : Window
    {
        public ForgotPassword()
        {
            InitializeComponent();
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A blank or all-space id is refused before any request is made.
                if (txtLoginId.Text.Trim() == "")
                {
                    Utils.ErrorDialog("Invalid", "Please enter your login id.");
                    return;
                }

                ServerSettings settings = DB_Helper.getInstance().getServerSettings();
                // The id is URL-escaped, so a space or an & in it cannot break the query string.
                string url = "http://" + settings.getIP() + ":" + settings.getPort() + "/Service.asmx/" + Utils.WebServiceMethods.ForgotPassword + "?studentLoginId=" + Uri.EscapeDataString(txtLoginId.Text.Trim());
                Dictionary<string, string> result = Utils.callWebService(url);

                // A reply lacking either Status or Message is reported as a server-settings
                // problem, and the window stays open.
                if (!result.ContainsKey("Status") || !result.ContainsKey("Message"))
                {
                    MessageBox.Show("Error in server response. \nPlease check server settings and try again.", "Oops...");
                    return;
                }

                MessageBox.Show(result["Message"], "Forgot Password");
                // Compared with the exact text "true"; any other value keeps the window open so
                // the user can try again.
                if (result["Status"] == "true")
                    Close();
            }
            catch (Exception ex)
            {
                // Network or parsing failures are only logged; the user sees no message.
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }
    }
}

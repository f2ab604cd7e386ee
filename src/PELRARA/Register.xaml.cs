/*
 * Checks that all five fields are filled in, then sends them URL-escaped in one GET request to the
 * server's RegisterStudentWeb method. It shows the server's message and closes only when Status is
 * "success".
 */
using SHIELD.Helpers;
using System;
using System.Collections.Generic;
using System.Windows;

namespace PELRARA
{
    /// <summary>
    /// Interaction logic for Register.xaml: registers a student with the server. Login closed itself
    /// when it opened this window, so a new Login opens whenever this one closes (on Closing, before
    /// the app would end with its last window).
    /// </summary>
    public partial class Register : Window
    {
        public Register()
        {
            InitializeComponent();
            // Runs on every close, whether after a successful registration, a failed attempt or
            // the user closing the window, so a Login follows each time.
            Closing += (a, b) => new Login();
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Fields are checked after Trim, so spaces alone do not count. The password is
                // trimmed only for this check and is sent as typed.
                if (txtName.Text.Trim() == "" || txtEmail.Text.Trim() == "" || txtMobile.Text.Trim() == "" || txtLoginId.Text.Trim() == "" || txtPwd.Password.Trim() == "")
                {
                    Utils.ErrorDialog("Invalid", "Please fill in the details.");
                    return;
                }

                ServerSettings settings = DB_Helper.getInstance().getServerSettings();
                // ProfilePic is sent empty. Each value is escaped, so an & or = inside it stays
                // within its own parameter.
                string registerParameters = "StudentName=" + Uri.EscapeDataString(txtName.Text.Trim()) + "&StudentEmail=" + Uri.EscapeDataString(txtEmail.Text.Trim()) + "&Password=" + Uri.EscapeDataString(txtPwd.Password) + "&StudentMobileNo=" + Uri.EscapeDataString(txtMobile.Text.Trim()) + "&ProfilePic=&StudentId=" + Uri.EscapeDataString(txtLoginId.Text.Trim());
                string url = "http://" + settings.getIP() + ":" + settings.getPort() + "/Service.asmx/" + Utils.WebServiceMethods.RegisterStudentWeb + "?" + registerParameters;
                Dictionary<string, string> result = Utils.callWebService(url);

                if (!result.ContainsKey("Status") || !result.ContainsKey("Message"))
                {
                    MessageBox.Show("Error in server response. \nPlease check server settings and try again.", "Oops...");
                    return;
                }

                MessageBox.Show(result["Message"], "Register");
                // The success value here is "success", while ForgotPassword expects "true". Any
                // other value keeps the form open for another try.
                if (result["Status"] == "success")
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

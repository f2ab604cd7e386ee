using SHIELD.Helpers;
using System;
using System.Collections.Generic;
using System.Windows;

namespace PELRARA
{
    /// <summary>
    /// Stores the local profile of a student's first offline sign-in: name, e-mail and mobile from the
    /// server's GET_PROFILE answer where it gives them, else the login id.
    /// Login constructs it, closes itself and only then opens the library. Being a window (never shown),
    /// it keeps the application from ending when Login closes as its last window, and closes itself
    /// once the library is open.
    /// </summary>
    public class UpdateProfile : Window
    {
        public UpdateProfile(string loginId, string pwd, bool isFromCdLms)
        {
            try
            {
                ServerSettings settings = DB_Helper.getInstance().getServerSettings();
                string url = "http://" + settings.getIP() + ":" + settings.getPort() + "/Service.asmx/" + Utils.WebServiceMethods.GET_PROFILE + "?studentLoginId=" + loginId;
                Dictionary<string, string> result = Utils.callWebService(url);

                string name = loginId, email = "", mobile = "";
                if (result.ContainsKey("Status") && result["Status"] == "success")
                {
                    name = result["StudentName"];
                    email = result["StudentEmail"];
                    mobile = result["StudentMobileNo"];
                }
                DB_Helper.getInstance().createStudentProfile(new StudentProfile(loginId, name, email, mobile, "", pwd));
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
            Dispatcher.BeginInvoke(new Action(Close));
        }
    }
}

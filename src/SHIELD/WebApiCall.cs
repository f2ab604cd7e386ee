using PELRARA;
using SHIELD.Helpers;
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace SHIELD
{
    /// <summary>
    /// Calls of the server's JSON API, and the server's clock.
    /// </summary>
    public static class WebApiCall
    {
        /// <summary>
        /// Sends a request with the given method to url, its values in the query string (every
        /// caller passes no data or content type), and returns the body of the answer. An answer
        /// with an error status still returns its body; a failure without an answer throws.
        /// </summary>
        public static string Post(string url, string data, string contentType, string method)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            if (method != "GET")
                request.ContentLength = 0;

            WebResponse response;
            try
            {
                response = request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                response = ex.Response;
            }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The server's time (local time), from the Date header of its answer to GetBaseAPI at the
        /// configured server address; the computer's own time when the server cannot be reached.
        /// </summary>
        public static DateTime GetServerTime()
        {
            try
            {
                ServerSettings settings = DB_Helper.getInstance().getServerSettings();
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + settings.getIP() + ":" + settings.getPort() + "/Service.asmx/GetBaseAPI");
                request.Timeout = 5000;
                WebResponse response;
                try
                {
                    response = request.GetResponse();
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    response = ex.Response;
                }
                using (response)
                {
                    return DateTime.Parse(response.Headers["Date"], CultureInfo.InvariantCulture);
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, "GetServerTime", "");
                return DateTime.Now;
            }
        }
    }
}

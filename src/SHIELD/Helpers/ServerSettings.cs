/*
 * Holds a server IP address and port, fixed at construction and read through getIP and getPort;
 * WebApiCall.GetServerTime builds its request URL from them.
 */
namespace SHIELD.Helpers
{
    /// <summary>
    /// Address of the content/sign-in server.
    /// </summary>
    public class ServerSettings
    {
        private string ip;
        private int port;

        public ServerSettings(string ip, int port)
        {
            this.ip = ip;
            this.port = port;
        }

        public string getIP()
        {
            return ip;
        }

        public int getPort()
        {
            return port;
        }
    }
}

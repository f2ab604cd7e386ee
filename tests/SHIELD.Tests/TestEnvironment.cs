using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SHIELD.Tests
{
    // One database and one server stand-in for the whole run: the database file is a fresh
    // temporary file set before DB_Helper's first use, and the server runs in-process on a free
    // loopback port, with a temporary copy of its data file, and is stored as the server settings.
    internal static class TestEnvironment
    {
        private static readonly object gate = new object();
        private static ShieldServer.StandInServer server;

        public static int Port { get; private set; }

        public static string Folder { get; private set; }

        public static void Init()
        {
            lock (gate)
            {
                if (server != null)
                    return;
                Folder = Path.Combine(Path.GetTempPath(), "shield-tests-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Folder);
                PELRARA.DB_Helper.DB_NAME = Path.Combine(Folder, "shield.db");
                string data = Path.Combine(Folder, "server-data.json");
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"), data);
                Port = FreePort();
                server = new ShieldServer.StandInServer(Port, data);
                server.Start();
                PELRARA.DB_Helper.getInstance().setServerSettings("127.0.0.1", Port);
            }
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}

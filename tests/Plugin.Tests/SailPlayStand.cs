/*
 * Runs a local SailPlay server on a free loopback port for one test and hands out client configs
 * that match its single department.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Clients.SailPlay.Models;
using SailPlay.Server;

namespace Plugin.Tests
{
    /// <summary>The SailPlay stand-in on a free port of 127.0.0.1, with one department and the data a test gives.</summary>
    public sealed class SailPlayStand : IDisposable
    {
        public SailPlayStand(SailPlayData data = null)
        {
            Data = data ?? new SailPlayData();
            // Replaces any department in the given data, so Config's defaults always match it.
            Data.Department = new Department { Id = "1001", Key = "key", Pin = "1234" };
            Server = new SailPlayServer(FreePort(), Data).Start();
        }

        public SailPlayData Data { get; }

        public SailPlayServer Server { get; }

        /// <summary>
        /// Only the key varies, letting a test log in with a wrong one.
        /// </summary>
        public SailPlayConfig Config(string key = "key") => new SailPlayConfig
        {
            Server = Server.Url, StoreDepartmentId = "1001", StoreDepartmentKey = key, PinCode = "1234"
        };

        public void Dispose() => Server.Dispose();

        private static int FreePort()
        {
            // Port 0 makes the system choose an unused port; the listener is stopped right away so
            // the server can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}

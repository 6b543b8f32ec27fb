/*
 * Starts a Python TDS server script once for the whole test assembly, as an xUnit assembly
 * fixture, and publishes its address for SqlServerDBUtility and the forms. The constructor picks a
 * free loopback port, walks up from the test output folder to the first folder that holds a stubs
 * directory, and waits for the script's first output line before tests connect. Dispose kills the
 * process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: AssemblyFixture(typeof(UpgradeTool.Tests.SqlServerStandIn))]

namespace UpgradeTool.Tests
{
    /// <summary>Starts stubs/sqlserver/tds_server.py on a free port of 127.0.0.1 for the test run.</summary>
    public sealed class SqlServerStandIn : IDisposable
    {
        public const string User = "sa";
        public const string Password = "Test#Pass1";
        public static string Server { get; private set; }

        private readonly Process process;

        public SqlServerStandIn()
        {
            // Port 0 lets the operating system choose a free port. The listener is stopped so that
            // the script can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            DirectoryInfo dir = new DirectoryInfo(Harness.UpgradeDir);
            // The walk goes up one parent at a time until stubs is found.
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                dir = dir.Parent;
            string script = Path.Combine(dir.FullName, "stubs", "sqlserver", "tds_server.py");
            process = Process.Start(new ProcessStartInfo("python3", string.Format("\"{0}\" {1} {2} {3}", script, port, User, Password))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The first line the script prints marks it as ready to accept connections.
            process.StandardOutput.ReadLine();
            // SqlClient takes a port in the server= value in the form host,port.
            Server = "127.0.0.1," + port;
        }

        public static string ConnStr(string database)
        {
            return string.Format("server={0}; database={1}; User ID={2}; Password={3}", Server, database, User, Password);
        }

        public void Dispose()
        {
            // The server only stops when its process is killed here, at the end of the test run.
            process.Kill();
            process.Dispose();
        }
    }
}

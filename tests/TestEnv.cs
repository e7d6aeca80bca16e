using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalnoVan.Tests
{
    /// <summary>
    /// What the tests share: the back-end stand-in (stubs/SoaBackend) on 127.0.0.1:18090, started once
    /// as its own process, and the test folder.
    /// </summary>
    public static class TestEnv
    {
        /// <summary>
        /// The port of XunPei.SOA.URL in the tests' App.config.
        /// </summary>
        public static readonly int SoaPort = new Uri(System.Configuration.ConfigurationManager.AppSettings["XunPei.SOA.URL"]).Port;
        private static Process soa;

        /// <summary>
        /// What the stand-in printed: one line per request, with the request's action and parameters.
        /// </summary>
        public static readonly System.Collections.Generic.List<string> SoaLog = new System.Collections.Generic.List<string>();

        public static string Dir
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>
        /// Starts the back-end stand-in unless it already answers.
        /// </summary>
        public static void StartSoa()
        {
            if (soa != null && !soa.HasExited) return;
            soa = Process.Start(new ProcessStartInfo("mono", "SoaBackend.exe " + SoaPort)
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            soa.OutputDataReceived += (s, e) => { if (e.Data != null) lock (SoaLog) SoaLog.Add(e.Data); };
            soa.BeginOutputReadLine();
            soa.BeginErrorReadLine();
            AppDomain.CurrentDomain.DomainUnload += (s, e) =>
            {
                StopSoa();
                // Mono keeps the spent timers of the HTTP calls until its timer thread wakes; waking it
                // once here keeps the unload from hanging on them
                using (new Timer(_ => { }, null, 0, Timeout.Infinite)) Thread.Sleep(200);
            };
            for (int i = 0; i < 100 && !Answers(SoaPort); i++) Thread.Sleep(100);
        }

        public static void StopSoa()
        {
            if (soa != null && !soa.HasExited)
            {
                soa.Kill();
                soa.WaitForExit(5000);
            }
            soa = null;
        }

        public static bool Answers(int port)
        {
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", port)) return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}

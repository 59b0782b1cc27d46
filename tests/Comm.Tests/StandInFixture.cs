using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;

namespace Comm.Tests
{
    /// <summary>
    /// Starts the laser radar stand-in (stubs/ClrInstrument) as its own process on a free port
    /// pair, the way the README starts it, and stops it at the end.
    /// </summary>
    public class StandInFixture : IDisposable
    {
        public const string HostName = "CommTestsCLR";
        public readonly int Port;
        private readonly Process _proc;
        private readonly string _strDir = Path.Combine(Path.GetTempPath(), "CommTests-" + Guid.NewGuid().ToString("N"));
        private string _strErr = "";
        private readonly ManualResetEvent _eventReady = new ManualResetEvent(false);

        public StandInFixture()
        {
            // Session writes per-instrument times under HKCU; Mono keeps HKCU under
            // ~/.mono/registry, read once at start-up, so it is pointed at a temporary folder.
            Type keyHandler = typeof(Registry).Assembly.GetType("Microsoft.Win32.KeyHandler");
            if (keyHandler != null)
                keyHandler.GetField("user_store", BindingFlags.Static | BindingFlags.NonPublic)
                    .SetValue(null, Path.Combine(_strDir, ".mono/registry"));

            Directory.CreateDirectory(_strDir);
            string strScene = Path.Combine(_strDir, "scene.txt");
            File.WriteAllText(strScene, "TB1 ToolingBall 0 0 5\nTR1 Trihedral 0 1 -4 0.1 0.2 0.3\n");

            Port = FreePortPair();
            // CodeBase, not Location: the test runner may run a shadow copy of the test folder.
            string strExe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(ClrInstrument.Instrument).Assembly.CodeBase).LocalPath), "ClrInstrument.exe");
            bool bMono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo psi = new ProcessStartInfo(bMono ? "mono" : strExe,
                (bMono ? "\"" + strExe + "\" " : "") + Port + " \"" + strScene + "\" " + HostName);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            _proc = Process.Start(psi);
            _proc.ErrorDataReceived += delegate(object sender, DataReceivedEventArgs e) { if (e.Data != null) _strErr += e.Data + "\n"; };
            _proc.BeginErrorReadLine();
            _proc.OutputDataReceived += delegate(object sender, DataReceivedEventArgs e)
            {
                if (e.Data != null && e.Data.Contains("stand-in"))
                    _eventReady.Set();
            };
            _proc.BeginOutputReadLine();
            if (!_eventReady.WaitOne(20000))
                throw new Exception("The laser radar stand-in did not start: " + psi.FileName + " " + psi.Arguments + " " + _strErr);
        }

        /// <summary>
        /// A port P with P+1 free too.
        /// </summary>
        private static int FreePortPair()
        {
            for (int i = 0; i < 50; i++)
            {
                TcpListener l1 = new TcpListener(IPAddress.Loopback, 0);
                l1.Start();
                int nPort = ((IPEndPoint)l1.LocalEndpoint).Port;
                try
                {
                    TcpListener l2 = new TcpListener(IPAddress.Loopback, nPort + 1);
                    l2.Start();
                    l2.Stop();
                    return nPort;
                }
                catch (SocketException)
                {
                }
                finally
                {
                    l1.Stop();
                }
            }
            throw new Exception("No free port pair");
        }

        public void Dispose()
        {
            if (!_proc.HasExited)
                _proc.Kill();
            _proc.WaitForExit(5000);
            try { Directory.Delete(_strDir, true); } catch (IOException) { }
        }
    }
}

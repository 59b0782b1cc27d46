using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests.Shared
{
    /// <summary>
    /// Starts the laser radar stand-in (stubs/ClrInstrument) as its own process on a free port
    /// pair, the way the README starts it, with the given scene file, and stops it at the end.
    /// </summary>
    sealed class StandInProcess : IDisposable
    {
        public readonly int Port;
        private readonly Process _proc;
        private string _strErr = "";

        public StandInProcess(string strScene, string strHostName)
        {
            Port = FreePortPair();
            // CodeBase, not Location: the test runner may run a shadow copy of the test folder.
            string strExe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(ClrInstrument.Instrument).Assembly.CodeBase).LocalPath), "ClrInstrument.exe");
            bool bMono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo psi = new ProcessStartInfo(bMono ? "mono" : strExe,
                (bMono ? "\"" + strExe + "\" " : "") + Port + " \"" + strScene + "\" " + strHostName);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            ManualResetEvent ready = new ManualResetEvent(false);
            _proc = Process.Start(psi);
            _proc.ErrorDataReceived += delegate(object sender, DataReceivedEventArgs e) { if (e.Data != null) _strErr += e.Data + "\n"; };
            _proc.BeginErrorReadLine();
            _proc.OutputDataReceived += delegate(object sender, DataReceivedEventArgs e)
            {
                if (e.Data != null && e.Data.Contains("stand-in"))
                    ready.Set();
            };
            _proc.BeginOutputReadLine();
            if (!ready.WaitOne(20000))
            {
                Dispose();
                throw new Exception("The laser radar stand-in did not start: " + psi.FileName + " " + psi.Arguments + " " + _strErr);
            }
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
                catch (SocketException) { }
                finally { l1.Stop(); }
            }
            throw new Exception("No free port pair");
        }

        public void Dispose()
        {
            if (!_proc.HasExited)
                _proc.Kill();
            _proc.WaitForExit(5000);
        }
    }
}

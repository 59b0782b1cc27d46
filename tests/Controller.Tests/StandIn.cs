using System;
using System.IO;
using System.Net;
using System.Threading;
using Ralronix.CLR.Controller;
using Tests.Shared;

namespace Controller.Tests
{
    /// <summary>
    /// Starts the laser radar stand-in (stubs/ClrInstrument) on a free port pair with a known
    /// scene, and connects one ClrController to it the way the connect dialog does.
    /// </summary>
    public class StandIn : IDisposable
    {
        // Scene (metres, instrument frame): two tooling balls and a trihedral.
        public static readonly double[] TB1 = { -1.2308, 0.4992, 4.8204 };
        public static readonly double[] TB2 = { 2.0, -0.3, 6.0 };
        /// <summary>
        /// TR1 holds six numbers: the first three are written as the trihedral's position, and the
        /// last three as the Alpha, Beta and Gamma that the trihedral test expects back.
        /// </summary>
        public static readonly double[] TR1 = { -0.5, 0.2, 3.0, 0.1, -0.05, 0.2 };

        public readonly ClrController Controller;
        private readonly StandInProcess _standIn;
        private readonly string _strDir = Path.Combine(Path.GetTempPath(), "ControllerTests-" + Guid.NewGuid().ToString("N"));

        public StandIn()
        {
            TestRegistry.Use();
            Directory.CreateDirectory(_strDir);
            string strScene = Path.Combine(_strDir, "scene.txt");
            // Invariant culture writes a dot as the decimal separator, so the scene text is the
            // same on any locale.
            File.WriteAllText(strScene, string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "TB1 ToolingBall {0} {1} {2}\nTB2 ToolingBall {3} {4} {5}\nTR1 Trihedral {6} {7} {8} {9} {10} {11}\n",
                TB1[0], TB1[1], TB1[2], TB2[0], TB2[1], TB2[2], TR1[0], TR1[1], TR1[2], TR1[3], TR1[4], TR1[5]));

            _standIn = new StandInProcess(strScene, "ControllerTestsCLR");
            int nPort = _standIn.Port;

            Controller = new ClrController();
            Controller.Session.Connection.Connect(new IPEndPoint(IPAddress.Loopback, nPort), "ControllerTestsCLR");
            // Polls every 50 ms for up to 300 tries, about 15 s, until the connection is
            // initialized and the session is idle. Only initialization is checked afterwards, so a
            // session that is still busy does not fail the fixture.
            for (int i = 0; i < 300 && !(Controller.Session.Connection.Initialized && !Controller.Session.IsBusy); i++)
                Thread.Sleep(50);
            if (!Controller.Session.Connection.Initialized)
                throw new Exception("The connect-time queries did not complete");
        }

        public void Dispose()
        {
            Controller.Session.Connection.Disconnect();
            _standIn.Dispose();
            // An IOException while deleting the temporary folder is ignored.
            try { Directory.Delete(_strDir, true); } catch (IOException) { }
        }
    }
}

using System;
using System.IO;
using Tests.Shared;

namespace Comm.Tests
{
    /// <summary>
    /// The laser radar stand-in with a small scene, for the whole test class.
    /// </summary>
    public class StandInFixture : IDisposable
    {
        public const string HostName = "CommTestsCLR";
        public readonly int Port;
        private readonly StandInProcess _standIn;
        private readonly string _strDir = Path.Combine(Path.GetTempPath(), "CommTests-" + Guid.NewGuid().ToString("N"));

        public StandInFixture()
        {
            // Session writes per-instrument times under HKCU.
            UserRegistry.PointAt(_strDir);

            Directory.CreateDirectory(_strDir);
            string strScene = Path.Combine(_strDir, "scene.txt");
            File.WriteAllText(strScene, "TB1 ToolingBall 0 0 5\nTR1 Trihedral 0 1 -4 0.1 0.2 0.3\n");
            _standIn = new StandInProcess(strScene, HostName);
            Port = _standIn.Port;
        }

        public void Dispose()
        {
            _standIn.Dispose();
            try { Directory.Delete(_strDir, true); } catch (IOException) { }
        }
    }
}

// Example host of MiraTro: the program that loads the projection library and drives it through
// ProjectionInteractor (connect, display context, calibration, projection, menus, clipping, focus).
using System;
using System.Configuration;
using System.Windows.Forms;

namespace MiraTroHost
{
    public static class Program
    {
        /// <summary>
        /// MiraTroHost.exe [network-address]: where network projectors are sought; by default the
        /// NetworkProjectors setting of MiraTroHost.exe.config, 127.0.0.1. An empty address leaves
        /// the parallel port only.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            string network = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["NetworkProjectors"];
            Application.EnableVisualStyles();
            Application.Run(new MainForm(network == null ? "127.0.0.1" : network));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Ralronix.CLR.Controller;
using Ralronix.CLR.UI.ClrCtrls;
using Tests.Shared;

namespace UI.Tests
{
    /// <summary>
    /// The registry in a folder of the test output, the laser radar stand-in on a free port pair, and a
    /// ClrController with its ClrUI, created the way the host creates them.
    /// </summary>
    public class Fixture : IDisposable
    {
        public const string HostName = "UITestsCLR";
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "UITests-" + Guid.NewGuid().ToString("N"));
        public readonly int Port;
        public ClrController Controller;
        public ClrUI UI;
        readonly StandInProcess _standIn;

        public Fixture()
            : this("TB1 ToolingBall -1.2308 0.4992 4.8204\nTR1 Trihedral -0.5 0.2 3.0 0.1 -0.05 0.2\n")
        {
        }

        /// <summary>
        /// The stand-in measures the targets of the given scene text.
        /// </summary>
        protected Fixture(string strSceneText)
        {
            Directory.CreateDirectory(Dir);
            RedirectRegistry();

            string strScene = Path.Combine(Dir, "scene.txt");
            File.WriteAllText(strScene, strSceneText);
            _standIn = new StandInProcess(strScene, HostName);
            Port = _standIn.Port;
            try
            {
                Ui.Run(() =>
                {
                    Controller = new ClrController();
                    UI = new ClrUI(Controller);
                });
            }
            catch
            {
                _standIn.Dispose();
                throw;
            }
            Controller.Session.Prefs.DoSelfTestOnConnect = false;
            Controller.Session.Prefs.ShowIRPowerSpectrumOnConnect = false;
        }

        static string s_strRegistry;

        /// <summary>
        /// Once per process (every fixture shares it): Mono keeps HKCU under ~/.mono/registry,
        /// read once, and HKLM under MONO_REGISTRY_PATH; both go to a folder of the test output.
        /// </summary>
        static void RedirectRegistry()
        {
            lock (typeof(Fixture))
            {
                if (s_strRegistry != null)
                    return;
                // A folder of the test output, emptied at the start of each run.
                s_strRegistry = Path.Combine(Path.GetDirectoryName(typeof(Fixture).Assembly.Location), "registry");
                if (Directory.Exists(s_strRegistry))
                    Directory.Delete(s_strRegistry, true);
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(s_strRegistry, "machine"));
                UserRegistry.PointAt(s_strRegistry);
            }
        }

        /// <summary>
        /// Connects directly (for the dialogs that need an instrument) and waits for the
        /// connect-time queries.
        /// </summary>
        public void Connect()
        {
            if (!Controller.Session.Connection.Connected)
                Controller.Session.Connection.Connect(new IPEndPoint(IPAddress.Loopback, Port), HostName);
            WaitReady();
        }

        public void WaitReady()
        {
            // The version comes back inside the connect-time query group, so the group has begun.
            Wait.Until(() => Controller.Session.Connection.Initialized && Controller.Session.Version != null
                && !Controller.Session.InGroup && !Controller.Session.IsBusy);
        }

        public void Dispose()
        {
            Controller.Session.Connection.Disconnect();
            _standIn.Dispose();
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }

    static class Wait
    {
        public static void Until(Func<bool> cond, int nMs = 15000)
        {
            for (int i = 0; i < nMs / 10; i++)
            {
                if (cond())
                    return;
                Thread.Sleep(10);
            }
            throw new TimeoutException("Condition not met");
        }
    }

    /// <summary>
    /// One thread with a message loop for every form, and a driver that works a modal dialog
    /// from a timer on that thread while the dialog's ShowDialog runs.
    /// </summary>
    static class Ui
    {
        static Control s_ctl;
        static readonly object s_lock = new object();

        /// <summary>
        /// Starts the UI thread on first use (not in a static constructor: the thread sets s_ctl,
        /// which would wait for that constructor).
        /// </summary>
        static Control Ctl
        {
            get
            {
                lock (s_lock)
                {
                    if (s_ctl == null)
                    {
                        Control ctl = null;
                        ManualResetEvent ready = new ManualResetEvent(false);
                        Thread t = new Thread(() =>
                        {
                            ctl = new Control();
                            IntPtr h = ctl.Handle;
                            ready.Set();
                            Application.Run();
                        });
                        t.IsBackground = true;
                        t.SetApartmentState(ApartmentState.STA);
                        t.Start();
                        ready.WaitOne();
                        s_ctl = ctl;
                    }
                    return s_ctl;
                }
            }
        }

        public static void Run(System.Action a)
        {
            Exception err = null;
            Ctl.Invoke(new MethodInvoker(() => { try { a(); } catch (Exception e) { err = e; } }));
            if (err != null)
                throw new Exception(err.Message, err);
        }

        /// <summary>
        /// Calls show on the UI thread; each step runs on the open dialog of type T until it
        /// returns true (within 30 s), then the next; after the last step the dialog is closed if
        /// still open. When a step fails or times out (or the dialog never shows), every form opened
        /// since show was called is closed, newest first, so that show returns and the test fails.
        /// </summary>
        public static R Drive<T, R>(Func<R> show, params Func<T, bool>[] steps) where T : Form
        {
            R result = default(R);
            Exception err = null;
            Run(() =>
            {
                int nStep = 0;
                DateTime tmEnd = DateTime.Now.AddSeconds(30);
                List<Form> before = Application.OpenForms.Cast<Form>().ToList();
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                timer.Interval = 50;
                timer.Tick += delegate
                {
                    T frm = Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible);
                    try
                    {
                        while (frm != null && nStep < steps.Length && steps[nStep](frm))
                        {
                            nStep++;
                            tmEnd = DateTime.Now.AddSeconds(30);
                        }
                        if ((frm == null || nStep < steps.Length) && DateTime.Now > tmEnd)
                            throw new TimeoutException(typeof(T).Name + (frm == null ? ": not shown" : ": step " + nStep + " not done"));
                    }
                    catch (Exception e)
                    {
                        err = e;
                        timer.Stop();
                        foreach (Form f in Application.OpenForms.Cast<Form>().Except(before).Reverse().ToList())
                            f.Close();
                        return;
                    }
                    if (frm != null && nStep == steps.Length)
                    {
                        timer.Stop();
                        frm.Close();
                    }
                };
                timer.Start();
                try { result = show(); }
                finally { timer.Stop(); timer.Dispose(); }
            });
            if (err != null)
                throw new Exception(err.Message, err);
            return result;
        }

        public static void Drive<T>(System.Action show, params Func<T, bool>[] steps) where T : Form
        {
            Drive<T, bool>(() => { show(); return true; }, steps);
        }

        /// <summary>
        /// A control (or other field) of a form, by its field name.
        /// </summary>
        public static F Get<F>(object obj, string strField)
        {
            for (Type t = obj.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo fi = t.GetField(strField, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (fi != null)
                    return (F)fi.GetValue(obj);
            }
            throw new MissingFieldException(obj.GetType().Name, strField);
        }

        public static bool Click(Form frm, string strButton)
        {
            Get<Button>(frm, strButton).PerformClick();
            return true;
        }

        public static bool Type(Form frm, string strTextBox, string strText)
        {
            Get<TextBox>(frm, strTextBox).Text = strText;
            return true;
        }
    }
}

/*
 * Appends text lines to log files chosen by registry settings under HKCU, through the single
 * shared Instance. The first Log call, and the first after Reset, reads an output flag set and a
 * directory. SpecifiedPath writes to a new timestamped file in that directory and RootPath to a
 * fixed file, each independently. Failed writes are dropped, and a failure while preparing the
 * timestamped file turns off only that output.
 */
using System;
using System.Text;
using Microsoft.Win32;
using System.IO;

namespace Ralronix.CLR.Core
{
    public class DiagnosticLog
    {
        [Flags]
        public enum LogOutput : int
        {
            None = 0x00,
            SpecifiedPath = 0x01,
            RootPath = 0x02
        }
        public static DiagnosticLog Instance = new DiagnosticLog();

        private bool _bInitialized = false;
        private LogOutput _outputType = LogOutput.None;
        private string _strSpecifiedPathFile = "";
        private readonly string c_strRootPathFile = "c:\\log.txt";

        private DiagnosticLog()
        {
        }

        /// <summary>
        /// Makes the next Log call reread the registry, which starts a new timestamped file if
        /// SpecifiedPath is on.
        /// </summary>
        public void Reset()
        {
            _bInitialized = false;
        }

        /// <summary>
        /// Formatting runs before the output check, so a bad format string or argument list throws
        /// even when logging is off.
        /// </summary>
        public void Log(string str, params object[] args)
        {
            Log(String.Format(str, args));
        }
        public void Log(string str)
        {
            if (!_bInitialized)
            {
                Initialize();
            }

            if (_outputType == LogOutput.None)
            {
                return;
            }

            if ((_outputType & LogOutput.SpecifiedPath) != LogOutput.None)
            {
                LogTo(_strSpecifiedPathFile, str);
            }
            if ((_outputType & LogOutput.RootPath) != LogOutput.None)
            {
                LogTo(c_strRootPathFile, str);
            }
        }

        private void LogTo( string strFile, string strLine )
        {
            try
            {
                // The file is opened and closed for each line; ASCII encoding writes '?' for
                // characters outside ASCII.
                StreamWriter sw = new StreamWriter(strFile, true, System.Text.Encoding.ASCII);
                sw.WriteLine(strLine);
                sw.Close();
            }
            catch (Exception)
            {
                // in case this file is in use..
                // just eat it
            }
        }
        private void Initialize()
        {
            _strSpecifiedPathFile = "";
            _outputType = LogOutput.None;
            // Set before the registry work, so a failure below is not retried on later calls.
            _bInitialized = true;

            try
            {
                RegistryKey rk = Registry.CurrentUser.CreateSubKey("Software\\Ralronix\\CLR\\DiagnosticLog");

                if (rk != null)
                {
                    object objVal = rk.GetValue("LogOutput");
                    if (objVal != null && objVal is int)
                    {
                        // The DWORD is cast without a range check; bits other than the two known
                        // flags are kept but ignored by Log.
                        _outputType = (LogOutput)objVal;
                    }
                    objVal = rk.GetValue("LogOutputDirectory");
                    if (objVal != null && objVal is string)
                    {
                        _strSpecifiedPathFile = (string)objVal;
                    }
                    else
                    {
                        _outputType &= ~LogOutput.SpecifiedPath;
                    }

                }
                if ((_outputType & LogOutput.SpecifiedPath) != LogOutput.None)
                {
                    if (!Directory.Exists(_strSpecifiedPathFile))
                    {
                        Directory.CreateDirectory(_strSpecifiedPathFile);
                    }

                    DateTime dtNow = DateTime.Now;
                    // Parts are not zero-padded: year Y, month 3, day 3 at 9:05:07 gives
                    // Y-3-3-9-5-7-Log.txt.
                    string strBaseName = String.Format("{0}-{1}-{2}-{3}-{4}-{5}-Log.txt",
                        dtNow.Year, dtNow.Month, dtNow.Day, dtNow.Hour, dtNow.Minute, dtNow.Second);
                    _strSpecifiedPathFile = Path.Combine(_strSpecifiedPathFile, strBaseName);

                    // create it empty, just to ensure existence
                    StreamWriter sw = new StreamWriter(_strSpecifiedPathFile);
                    // Creating or truncating the file here makes a bad path fail inside the try,
                    // turning off this output instead of failing on each write.
                    sw.Close();
                }
            }
            catch (Exception)
            {
                _strSpecifiedPathFile = "";
                _outputType &= ~LogOutput.SpecifiedPath;
            }
        }
    }
}

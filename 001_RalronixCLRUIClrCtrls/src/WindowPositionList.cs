/*
 * Reads every parsable value under the windows registry key into a name-keyed dictionary when
 * constructed. Lookups return a zero rectangle for unknown names. StoreWindowPosition updates the
 * dictionary and can write that one value at once, while Store writes every cached entry back.
 * WindowPositionInfo parses and formats a single "x,y,w,h" value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.Win32;

namespace Ralronix.CLR.UI.ClrCtrls
{
    #region class WindowPositionList...

    /// <summary>
    /// In-memory cache of window rectangles keyed by window name. It is backed by string values
    /// "x,y,w,h" under HKCU\Software\Ralronix\CLR\Windows.
    /// </summary>
    internal class WindowPositionList
    {
        public WindowPositionList()
        {
            _dict = Load();
        }

        private Dictionary<string, WindowPositionInfo> Load()
        {
            Dictionary<string, WindowPositionInfo> dict = new Dictionary<string, WindowPositionInfo>();
            // CreateSubKey opens the key or creates it, so the first run simply yields an empty
            // dictionary.
            RegistryKey rkWin = Registry.CurrentUser.CreateSubKey("Software\\Ralronix\\CLR\\Windows");
            string[] astrWindowPositionNames = rkWin.GetValueNames();
            foreach (string strWindowPositionName in astrWindowPositionNames)
            {
                WindowPositionInfo posInfo = new WindowPositionInfo();
                // Values that fail to parse are skipped; they stay in the registry but never reach
                // the dictionary.
                if (posInfo.Load(rkWin, strWindowPositionName))
                {
                    dict.Add(strWindowPositionName, posInfo);
                }
            }
            return dict;
        }

        public Rectangle GetWindowPosition(string strName)
        {
            if (_dict.ContainsKey(strName))
            {
                return _dict[strName].WindowRect;
            }
            // Returned for names that were never loaded or stored.
            return new Rectangle(0, 0, 0, 0);
        }

        /// <summary>
        /// Adds or replaces the entry. With bStoreToReg false the change stays in memory until
        /// Store is called.
        /// </summary>
        public void StoreWindowPosition(string strName, Rectangle rect, bool bStoreToReg)
        {
            WindowPositionInfo posInfo = new WindowPositionInfo(strName, rect);
            if (_dict.ContainsKey(strName))
            {
                _dict[strName] = posInfo;
            }
            else
            {
                _dict.Add(strName, posInfo);
            }
            if (bStoreToReg)
            {
                posInfo.Store();
            }
        }

        /// <summary>
        /// Writes every cached entry, including ones loaded and never changed.
        /// </summary>
        public void Store()
        {
            RegistryKey rkWin = Registry.CurrentUser.CreateSubKey("Software\\Ralronix\\CLR\\Windows");
            if (rkWin != null)
            {
                foreach (WindowPositionInfo posInfo in _dict.Values)
                {
                    posInfo.Store(rkWin);
                }
                rkWin.Close();
            }
        }

        // The dictionary key is the name, and it's for reference only
        private Dictionary<string, WindowPositionInfo> _dict;
    }

    #endregion

    #region class WindowPositionInfo

    internal class WindowPositionInfo
    {
        /// <summary>
        /// With an empty name, Store(RegistryKey) writes nothing, so a default-constructed instance
        /// that never loaded is not persisted.
        /// </summary>
        public Rectangle WindowRect = new Rectangle(0, 0, 0, 0);
        public string WindowName = "";

        public WindowPositionInfo(string str, Rectangle rect)
        {
            WindowName = str;
            WindowRect = rect;
        }

        public WindowPositionInfo() { }

        public void Store()
        {
            RegistryKey rkWin = Registry.CurrentUser.CreateSubKey("Software\\Ralronix\\CLR\\Windows");
            if (rkWin != null)
            {
                Store(rkWin);
                rkWin.Close();
            }     
        }

        /// <summary>
        /// Returns false and leaves the fields unchanged when the key is null, the value is missing
        /// or not a string, or it does not split into exactly four integers. For example,
        /// "10,20,300,200" gives Rectangle(10, 20, 300, 200).
        /// </summary>
        public bool Load(RegistryKey rk, string strValueName)
        {
            if (rk != null)
            {
                string str = rk.GetValue(strValueName) as string;
                if (str != null)
                {
                    string[] astr = str.Split(',');
                    int x, y, w, h;
                    if (astr.Length != 4 ||
                        !(int.TryParse(astr[0], out x) &&
                        int.TryParse(astr[1], out y) &&
                        int.TryParse(astr[2], out w) &&
                        int.TryParse(astr[3], out h)))
                    {
                        return false;
                    }
                    else
                    {
                        WindowName = strValueName;
                        WindowRect = new Rectangle(x, y, w, h);
                        return true;
                    }
                }
            }
            return false;
        }

        public void Store(RegistryKey rk)
        {
            if (rk != null && WindowName != null && WindowName.Length > 0)
            {
                // Writes Left, Top, Width and Height in the same x,y,w,h order that Load reads
                // back.
                rk.SetValue(WindowName,
                                string.Format("{0},{1},{2},{3}",
                                                this.WindowRect.Left, this.WindowRect.Top,
                                                this.WindowRect.Width, this.WindowRect.Height)
                           );
            }
        }
    }

    #endregion
}

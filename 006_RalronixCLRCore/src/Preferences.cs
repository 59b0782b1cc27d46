/*
 * Holds user settings in memory, loading them from HKCU Software\Ralronix\CLR and its Targets
 * subkey when constructed and writing them back only when SaveToReg is called. Values are stored
 * as strings: integers in plain form, doubles as round-trip invariant text and time spans as tick
 * counts. The GetRegValue helpers parse them back and try to write a default in place of any
 * missing or non-string value. Setters and edits to the DLL target list raise
 * OnPreferencesChanged, but loading happens before the list events are hooked, so construction
 * raises nothing. The DLL list is saved as numbered TargetDll values and can be pruned of missing
 * files on load.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using ArcSecond.Gemini.MathLibCS;

namespace Ralronix.CLR.Core
{
    /// <summary>
    /// User preferences kept under HKCU Software\Ralronix\CLR. Every setter raises
    /// OnPreferencesChanged only when the value really changes, so assigning the current value
    /// fires nothing.
    /// </summary>
    public class Preferences
    {
        /// <summary>
        /// Raised synchronously through FireChanged with empty EventArgs; handlers must read the
        /// properties again to learn what changed.
        /// </summary>
        public event System.EventHandler OnPreferencesChanged;

        #region private data members
        /// <summary>
        /// These initial values match the defaults in LoadFromReg, which overwrites them whenever
        /// the registry key opens, so a default change belongs in both places.
        /// </summary>
        private int _nGeneralTimeout = 25000;
        private int _nDefaultStacking = 4;
        private double _rDefaultToolingBallRadius = 0.00635;
        private Compensation _compensation = Compensation.COMPENSATION_ALL;
        /// <summary>
        /// Holds whatever DisplayFormat.TheInstance refers to when this object is created; it is
        /// neither saved nor loaded here.
        /// </summary>
        private DisplayFormat _df = DisplayFormat.TheInstance;
        private bool _bDoFlipTestAfterHoming = false;
        private bool _bAutoConnect = false;
        private int _nAutoConnectTimeout = 15000;
        private bool _bFlipVideoImageHorizontal = true;
        private bool _bDoSelfTestOnConnect = false;
        private bool _bStartVideoOnConnect = false;    
        /// <summary>
        /// 6 × 60 × 60 × 1000 evaluates to 21,600,000; LoadFromReg uses the same expression as its
        /// default.
        /// </summary>
        private int _nSelfTestInterval = 6 * 60 * 60 * 1000;
        private string _strDefaultCLRSystem = "";
        private bool _bShowIRPowerSpectrumOnConnect = true;   
        private int _nNumSNRBins = 4;
        private int _nBeamSteeringKeyRepeatRate = 120;  // units in ms
        /// <summary>
        /// TimeSpan(days, hours, minutes, seconds, ms): this is 12 hours and the next line one day;
        /// the LO separation pair below is two and three days.
        /// </summary>
        private TimeSpan _tsLastSelfTestWarn = new TimeSpan(0, 12, 0, 0, 0);
        private TimeSpan _tsLastSelfTestSevere = new TimeSpan(1, 0, 0, 0, 0);
        private double _rLastSelfTestWarnTemp = 5.0;
        private double _rLastSelfTestSevereTemp = 10.0;
        private TimeSpan _tsLastFlipTestWarn = new TimeSpan(0, 12, 0, 0, 0);
        private TimeSpan _tsLastFlipTestSevere = new TimeSpan(1, 0, 0, 0, 0);
        private double _rLastFlipTestWarnTemp = 5.0;
        private double _rLastFlipTestSevereTemp = 10.0;
        private TimeSpan _tsLastLOSepAdjWarn = new TimeSpan(2, 0, 0, 0, 0);
        private TimeSpan _tsLastLOSepAdjSevere = new TimeSpan(3, 0, 0, 0, 0);
        private double _rLastLOSepAdjWarnTemp = 5.0;
        private double _rLastLOSepAdjSevereTemp = 10.0;
        private bool _bLoadAllTargetsInExeDir = true;
        private bool _bPruneMissingDllEntriesOnLoad = true;
        /// <summary>
        /// Created inline so it exists before the constructor's LoadFromReg fills it; the field is
        /// never reassigned, since Targets_DllLoadList hands out this same object.
        /// </summary>
        private MList<string> _listDllTargetsToLoad = new MList<string>();
        #endregion

        #region constructors
        /// <summary>
        /// Reads the registry, so constructing this object both needs HKCU access and may write
        /// default values there.
        /// </summary>
        public Preferences()
        {
            // Loading runs before the list events are hooked, so the Clear and Add calls inside
            // LoadFromReg raise no OnPreferencesChanged.
            LoadFromReg();

            // one way to fire internal event: handle events on list
            _listDllTargetsToLoad.OnItemAdded += new MList<string>.ListItemIndexCallback(_listDllTargetsToLoad_OnItemAdded);
            _listDllTargetsToLoad.OnItemRemoved += new MList<string>.ListItemCallback(_listDllTargetsToLoad_OnItemRemoved);
            _listDllTargetsToLoad.OnListCleared += new MList<string>.ListClearedCallback(_listDllTargetsToLoad_OnListCleared);
        }
        #endregion

        #region private event handlers
        // way to forward events from MList that doesn't happen automatically
        private void _listDllTargetsToLoad_OnListCleared()
        {
            FireChanged();
        }
        private void _listDllTargetsToLoad_OnItemRemoved(string item)
        {
            // The removed item and any index are ignored; every list change is reported as one
            // general preference change.
            FireChanged();
        }
        private void _listDllTargetsToLoad_OnItemAdded(string item, int nIndex)
        {
            FireChanged();
        }
        #endregion

        #region public properties
        public int GeneralTimeout
        {
            get { return _nGeneralTimeout; }
            set
            {
                // Each setter follows this pattern: the field is assigned before FireChanged, so
                // handlers already see the new value; no setter writes to the registry.
                if (_nGeneralTimeout != value)
                {
                    _nGeneralTimeout = value;
                    FireChanged();
                }
            }
        }

        public int DefaultStacking
        {
            get { return _nDefaultStacking; }
            set
            {
                if (_nDefaultStacking != value)
                {
                    _nDefaultStacking = value;
                    FireChanged();
                }
            }
        }

        public Compensation Compensations
        {
            get { return _compensation; }
            set
            {
                if (_compensation != value)
                {
                    _compensation = value;
                    FireChanged();
                }
            }
        }

        public double DefaultToolingBallRadius
        {
            get { return _rDefaultToolingBallRadius; }
            set
            {
                // Compared with !=, so assigning NaN always counts as a change, since NaN never
                // equals itself, while 0.0 and -0.0 count as equal.
                if( _rDefaultToolingBallRadius != value )
                {
                    _rDefaultToolingBallRadius = value;
                    FireChanged();
                }
            }
        }

        // formats double values for display and accepts input 
        public DisplayFormat DisplayFormat
        {
            // No setter exists, so the formatter cannot be replaced through this object and
            // nothing done to it raises OnPreferencesChanged.
            get { return _df; }
        }

        public bool DoFlipTestAfterHoming
        {
            get { return _bDoFlipTestAfterHoming; }
            set
            {
                if (_bDoFlipTestAfterHoming != value)
                {
                    _bDoFlipTestAfterHoming = value;
                    FireChanged();
                }
            }
        }

        public bool AutoConnect
        {
            get { return _bAutoConnect; }
            set
            {
                if (_bAutoConnect != value)
                {
                    _bAutoConnect = value;
                    FireChanged();
                }
            }
        }
        public int AutoConnectTimeout
        {
            get { return _nAutoConnectTimeout; }
            set
            {
                if (_nAutoConnectTimeout != value)
                {
                    _nAutoConnectTimeout = value;
                    FireChanged();
                }
            }
        }

        public bool FlipVideoImageHorizontal
        {
            get { return _bFlipVideoImageHorizontal; }
            set
            {
                if (_bFlipVideoImageHorizontal != value)
                {
                    _bFlipVideoImageHorizontal = value;
                    FireChanged();
                }
            }
        }

        public bool DoSelfTestOnConnect
        {
            get { return _bDoSelfTestOnConnect; }
            set
            {
                if (_bDoSelfTestOnConnect != value)
                {
                    _bDoSelfTestOnConnect = value;
                    FireChanged();
                }
            }
        }

        public bool StartVideoOnConnect
        {
            get { return _bStartVideoOnConnect; }
            set
            {
                if (_bStartVideoOnConnect != value)
                {
                    _bStartVideoOnConnect = value;
                    FireChanged();
                }
            }
        }

        public int SelfTestInterval
        {
            get { return _nSelfTestInterval; }
            set
            {
                if (_nSelfTestInterval != value)
                {
                    _nSelfTestInterval = value;
                    FireChanged();
                }
            }
        }

        public string DefaultCLRSystem
        {
            get { return _strDefaultCLRSystem; }
            set
            {
                // Ordinal string comparison; setting the same text again fires nothing, but null
                // differs from an empty string and fires.
                if (_strDefaultCLRSystem != value)
                {
                    _strDefaultCLRSystem = value;
                    FireChanged();
                }
            }
        }

        public bool ShowIRPowerSpectrumOnConnect
        {
            get { return _bShowIRPowerSpectrumOnConnect; }
            set
            {
                if (_bShowIRPowerSpectrumOnConnect != value)
                {
                    _bShowIRPowerSpectrumOnConnect = value;
                    FireChanged();
                }
            }
        }

        public int NumSNRBins
        {
            get { return _nNumSNRBins; }
            set
            {
                // Values of one or less are ignored without error, so 1 leaves the old count and 2
                // is accepted; LoadFromReg assigns the field directly and bypasses this check.
                if (_nNumSNRBins != value && value > 1)
                {
                    _nNumSNRBins = value;
                    FireChanged();
                }
            }
        }

        /// <summary>
        /// TimeSpans compare by ticks, so spans of equal length are equal however they were built,
        /// e.g. 12 hours and 720 minutes.
        /// </summary>
        public TimeSpan LastSelfTestWarnTimeSpan
        {
            get { return _tsLastSelfTestWarn; }
            set
            { 
                if( _tsLastSelfTestWarn != value )
                {
                    _tsLastSelfTestWarn = value;
                    FireChanged();
                }
            }
        }
        public TimeSpan LastSelfTestSevereTimeSpan
        {
            get { return _tsLastSelfTestSevere; }
            set
            {
                if( _tsLastSelfTestSevere != value )
                {
                    _tsLastSelfTestSevere = value;
                    FireChanged();
                }
            }
        }
        /// <summary>
        /// These double thresholds compare with != like the radius, so NaN counts as a change on
        /// every assignment.
        /// </summary>
        public double LastSelfTestWarnTempDelta
        {
            get { return _rLastSelfTestWarnTemp; }
            set
            {
                if( _rLastSelfTestWarnTemp != value )
                {
                    _rLastSelfTestWarnTemp = value;
                    FireChanged();
                }
            }
        }
        public double LastSelfTestSevereTempDelta
        {
            get { return _rLastSelfTestSevereTemp; }
            set
            {
                if( _rLastSelfTestSevereTemp != value )
                {
                    _rLastSelfTestSevereTemp = value;
                    FireChanged();
                }
            }
        }
        public TimeSpan LastFlipTestWarnTimeSpan
        {
            get { return _tsLastFlipTestWarn; }
            set
            {
                if( _tsLastFlipTestWarn != value )
                {
                    _tsLastFlipTestWarn = value;
                    FireChanged();
                }
            }
        }
        public TimeSpan LastFlipTestSevereTimeSpan
        {
            get { return _tsLastFlipTestSevere; }
            set
            {
                if( _tsLastFlipTestSevere != value )
                {
                    _tsLastFlipTestSevere = value;
                    FireChanged();
                }
            }
        }
        public double LastFlipTestWarnTempDelta
        {
            get { return _rLastFlipTestWarnTemp; }
            set
            {
                if( _rLastFlipTestWarnTemp != value )
                {
                    _rLastFlipTestWarnTemp = value;
                    FireChanged();
                }
            }
        }
        public double LastFlipTestSevereTempDelta
        {
            get { return _rLastFlipTestSevereTemp; }
            set
            {
                if( _rLastFlipTestSevereTemp != value )
                {
                    _rLastFlipTestSevereTemp = value;
                    FireChanged();
                }
            }
        }

        public TimeSpan LastLOSepAdjWarnTimeSpan
        {
            get { return _tsLastLOSepAdjWarn; }
            set
            {
                if( _tsLastLOSepAdjWarn != value )
                {
                    _tsLastLOSepAdjWarn = value;
                    FireChanged();
                }
            }
        }
        public TimeSpan LastLOSepAdjSevereTimeSpan
        {
            get { return _tsLastLOSepAdjSevere; }
            set
            {
                if( _tsLastLOSepAdjSevere != value )
                {
                    _tsLastLOSepAdjSevere = value;
                    FireChanged();
                }
            }
        }
        public double LastLOSepAdjWarnTempDelta
        {
            get { return _rLastLOSepAdjWarnTemp; }
            set
            {
                if( _rLastLOSepAdjWarnTemp != value )
                {
                    _rLastLOSepAdjWarnTemp = value;
                    FireChanged();
                }
            }
        }
        public double LastLOSepAdjSevereTempDelta
        {
            get { return _rLastLOSepAdjSevereTemp; }
            set
            {
                if( _rLastLOSepAdjSevereTemp != value )
                {
                    _rLastLOSepAdjSevereTemp = value;
                    FireChanged();
                }
            }
        }
        /// <summary>
        /// Takes effect only at the next LoadFromReg; changing it does not prune the list already
        /// held.
        /// </summary>
        public bool Targets_PruneMissingDllEntriesOnLoad
        {
            get { return _bPruneMissingDllEntriesOnLoad; }
            set
            {
                if( _bPruneMissingDllEntriesOnLoad != value )
                {
                    _bPruneMissingDllEntriesOnLoad = value;
                    FireChanged();
                }
            }
        }
        /// <summary>
        /// Only stored, loaded and saved here; nothing in this class acts on it.
        /// </summary>
        public bool Targets_AutoLoadAllTargetsInExeDir
        {
            get { return _bLoadAllTargetsInExeDir; }
            set
            {
                if( _bLoadAllTargetsInExeDir != value )
                {
                    _bLoadAllTargetsInExeDir = value;
                    FireChanged();
                }
            }
        }
        /// <summary>
        /// Returns the live MList as a List&lt;string&gt;, not a copy; edits through it change what
        /// SaveToReg writes, and they raise OnPreferencesChanged when MList reports them through
        /// the events hooked in the constructor.
        /// </summary>
        public List<string> Targets_DllLoadList
        {
            get { return _listDllTargetsToLoad; }
        }
        public int BeamSteeringKeyRepeatRate
        {
            get { return _nBeamSteeringKeyRepeatRate; }
            set
            {
                if( _nBeamSteeringKeyRepeatRate != value )
                {
                    _nBeamSteeringKeyRepeatRate = value;
                    FireChanged();
                }
            }
        }
        #endregion

        #region public functions (save/load from registry)
        /// <summary>
        /// Nothing is written until this is called; setters only change memory. Values go out as
        /// strings so the string-only GetRegValue readers can parse them back.
        /// </summary>
        public void SaveToReg()
        {
            // CreateSubKey opens the key for writing and creates it if missing; both keys are
            // handled independently after their own null check.
            RegistryKey rk = Registry.CurrentUser.CreateSubKey("Software\\Ralronix\\CLR");

            if (rk != null)
            {
                rk.SetValue("GeneralTimeout", _nGeneralTimeout.ToString());
                rk.SetValue("DefaultStacking", _nDefaultStacking.ToString());
                // The R format with invariant culture writes a decimal point and enough digits for
                // GetRegValueDouble to restore the exact same double.
                rk.SetValue("DefaultToolingBallRadius", _rDefaultToolingBallRadius.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                // Stored as the enum's integer value, read back by GetRegValueInt and cast without
                // a range check.
                rk.SetValue("Compensation", ((int) _compensation).ToString());
                // Boolean.ToString gives True or False, which Boolean.TryParse in GetRegValueBool
                // accepts.
                rk.SetValue("DoFlipTestAfterHoming", _bDoFlipTestAfterHoming.ToString());
                rk.SetValue("AutoConnect", _bAutoConnect.ToString());
                rk.SetValue("AutoConnectTimeout", _nAutoConnectTimeout.ToString());
                rk.SetValue("FlipVideoImageHorizontal", _bFlipVideoImageHorizontal.ToString());
                rk.SetValue("DoSelfTestOnConnect", _bDoSelfTestOnConnect.ToString());
                rk.SetValue("StartVideoOnConnect", _bStartVideoOnConnect.ToString());
                rk.SetValue("SelfTestInterval", _nSelfTestInterval.ToString());
                rk.SetValue("DefaultCLRSystem", _strDefaultCLRSystem.ToString());
                rk.SetValue("ShowIRPowerSpectrumOnConnect", _bShowIRPowerSpectrumOnConnect.ToString());
                rk.SetValue("BeamSteeringKeyRepeatRate", _nBeamSteeringKeyRepeatRate.ToString());
                rk.SetValue("NumSNRBins", _nNumSNRBins.ToString());
                // Stored as ticks of 100 ns, e.g. the 12-hour default becomes 432000000000.
                rk.SetValue("LastSelfTestWarn", _tsLastSelfTestWarn.Ticks.ToString());
                rk.SetValue("LastSelfTestSevere", _tsLastSelfTestSevere.Ticks.ToString());
                rk.SetValue("LastSelfTestWarnTemp", _rLastSelfTestWarnTemp.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                rk.SetValue("LastSelfTestSevereTemp", _rLastSelfTestSevereTemp.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                rk.SetValue("LastFlipTestWarn", _tsLastFlipTestWarn.Ticks.ToString());
                rk.SetValue("LastFlipTestSevere", _tsLastFlipTestSevere.Ticks.ToString());
                rk.SetValue("LastFlipTestWarnTemp", _rLastFlipTestWarnTemp.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                rk.SetValue("LastFlipTestSevereTemp", _rLastFlipTestSevereTemp.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                rk.SetValue("LastLOSepAdjWarn", _tsLastLOSepAdjWarn.Ticks.ToString());
                rk.SetValue("LastLOSepAdjSevere", _tsLastLOSepAdjSevere.Ticks.ToString());
                rk.SetValue("LastLOSepAdjWarnTemp", _rLastLOSepAdjWarnTemp.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                rk.SetValue("LastLOSepAdjSevereTemp", _rLastLOSepAdjSevereTemp.ToString("R", System.Globalization.CultureInfo.InvariantCulture));

                rk.Close();
            }
            
            // write them all, writing the dlls as strings
            rk = Registry.CurrentUser.CreateSubKey("Software\\Ralronix\\CLR\\Targets");
            if( rk != null )
            {
                // SetValue with a bool stores its ToString text as a string value, so
                // GetRegValueBool can read these back.
                rk.SetValue("LoadAllTargetsInExeDir", _bLoadAllTargetsInExeDir);
                rk.SetValue("PruneMissingDllEntriesOnLoad", _bPruneMissingDllEntriesOnLoad);
                
                // remove all old ones, will add in the new ones
                string[] astrValNames =  rk.GetValueNames();
                foreach (string strName in astrValNames )
                {
                    if (strName.IndexOf("TargetDll") >= 0)
                    {
                        rk.DeleteValue(strName);
                    }
                }

                // ii++ inside the name uses the old value first, so the entries are TargetDll1,
                // TargetDll2 and so on in list order.
                int ii=1;
                foreach( string strDllPathFile in _listDllTargetsToLoad )
                {
                    // Paths are written unchanged, duplicates included, so a DLL listed twice is
                    // saved under two numbers.
                    rk.SetValue("TargetDll"+ii++.ToString(), strDllPathFile);
                }
                rk.Close();
            }
       }

        /// <summary>
        /// Called only from the constructor. CreateSubKey creates the key if absent, and each
        /// GetRegValue helper tries to write back its default when a value is missing, so a first
        /// run fills the registry with defaults.
        /// </summary>
        private void LoadFromReg()
        {
            RegistryKey rk = Registry.CurrentUser.CreateSubKey("Software\\Ralronix\\CLR");

            if (rk != null)
            {
                _nGeneralTimeout = GetRegValueInt(rk, "GeneralTimeout", 25000);
                _rDefaultToolingBallRadius = GetRegValueDouble(rk, "DefaultToolingBallRadius", 0.00635);
                _nDefaultStacking = GetRegValueInt(rk, "DefaultStacking", 4);
                // Any stored integer is cast to Compensation, including values with no named
                // member.
                _compensation = (Compensation) GetRegValueInt(rk, "Compensation", (int)Compensation.COMPENSATION_ALL);
                _bDoFlipTestAfterHoming = GetRegValueBool(rk, "DoFlipTestAfterHoming", false);
                _bAutoConnect = GetRegValueBool(rk, "AutoConnect", false);
                _nAutoConnectTimeout = GetRegValueInt(rk, "AutoConnectTimeout", 15000);
                _bFlipVideoImageHorizontal = GetRegValueBool(rk, "FlipVideoImageHorizontal", true);
                _bDoSelfTestOnConnect = GetRegValueBool(rk, "DoSelfTestOnConnect", false);
                _bStartVideoOnConnect = GetRegValueBool(rk, "StartVideoOnConnect", false);
                _nSelfTestInterval = GetRegValueInt(rk, "SelfTestInterval", 6 * 60 * 60 * 1000);
                _strDefaultCLRSystem = GetRegValueStr(rk, "DefaultCLRSystem", "");
                _bShowIRPowerSpectrumOnConnect = GetRegValueBool(rk, "ShowIRPowerSpectrumOnConnect", true);
                _nBeamSteeringKeyRepeatRate = GetRegValueInt(rk, "BeamSteeringKeyRepeatRate", 120);
                _nNumSNRBins = GetRegValueInt(rk, "NumSNRBins", 4);
                _tsLastSelfTestWarn = GetRegValueTimeSpan(rk, "LastSelfTestWarn", new TimeSpan(0, 12, 0, 0, 0));
                _tsLastSelfTestSevere = GetRegValueTimeSpan(rk, "LastSelfTestSevere", new TimeSpan(1, 0, 0, 0, 0));
                _rLastSelfTestWarnTemp = GetRegValueDouble(rk, "LastSelfTestWarnTemp", 5.0);
                _rLastSelfTestSevereTemp = GetRegValueDouble(rk, "LastSelfTestSevereTemp", 10.0);
                _tsLastFlipTestWarn = GetRegValueTimeSpan(rk, "LastFlipTestWarn", new TimeSpan(0, 12, 0, 0, 0));
                _tsLastFlipTestSevere = GetRegValueTimeSpan(rk, "LastFlipTestSevere", new TimeSpan(1, 0, 0, 0, 0));
                _rLastFlipTestWarnTemp = GetRegValueDouble(rk, "LastFlipTestWarnTemp", 5.0);
                _rLastFlipTestSevereTemp = GetRegValueDouble(rk, "LastFlipTestSevereTemp", 10.0);
                _tsLastLOSepAdjWarn = GetRegValueTimeSpan(rk, "LastLOSepAdjWarn", new TimeSpan(2, 0, 0, 0, 0));
                _tsLastLOSepAdjSevere = GetRegValueTimeSpan(rk, "LastLOSepAdjSevere", new TimeSpan(3, 0, 0, 0, 0));
                _rLastLOSepAdjWarnTemp = GetRegValueDouble(rk, "LastLOSepAdjWarnTemp", 5.0);
                _rLastLOSepAdjSevereTemp = GetRegValueDouble(rk, "LastLOSepAdjSevereTemp", 10.0);

                rk.Close();
            }

            rk = Registry.CurrentUser.CreateSubKey("Software\\Ralronix\\CLR\\Targets");
            if (rk != null)
            {
                // Read before the list so it already governs the file-existence check below.
                _bLoadAllTargetsInExeDir = GetRegValueBool(rk, "LoadAllTargetsInExeDir", true);
                _bPruneMissingDllEntriesOnLoad = GetRegValueBool(rk, "PruneMissingDllEntriesOnLoad", true);
                string[] astrValNames = rk.GetValueNames();
                // The list is emptied before reading, so loading never appends to entries already
                // held.
                _listDllTargetsToLoad.Clear();
                // Entries are added in the order GetValueNames returns, and any name containing
                // TargetDll qualifies, not only TargetDll plus a number.
                foreach (string strName in astrValNames)
                {
                    if (strName.IndexOf("TargetDll") >= 0)
                    {
                        // ensure name is good, file exists
                        string strDllPathFile = GetRegValueStr(rk, strName, "");
                        // Empty strings are skipped; a non-string value under such a name makes
                        // GetRegValueStr overwrite it with an empty string, so it is skipped too.
                        if( strDllPathFile.Length > 0 )
                        {
                            // With pruning on, a path whose file no longer exists is left out; its
                            // registry entry stays until the next SaveToReg rewrites the list
                            // without it.
                            if (!_bPruneMissingDllEntriesOnLoad || System.IO.File.Exists(strDllPathFile))
                            {
                                _listDllTargetsToLoad.Add(strDllPathFile);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Three outcomes, shared by the other GetRegValue helpers: a parsable string gives its
        /// value; an unparsable string gives the default and is left as stored; a missing or
        /// non-string value, such as a DWORD 1, gives the default and is overwritten by it through
        /// SafeSetValue.
        /// </summary>
        private bool GetRegValueBool(RegistryKey rk, string strName, bool bDefault)
        {
            object objVal = rk.GetValue(strName);
            if (objVal != null && objVal is string)
            {
                bool bVal;
                // Boolean.TryParse ignores case and surrounding white space, so true, TRUE and
                // True all parse.
                if (Boolean.TryParse((string)objVal, out bVal))
                {
                    return bVal;
                }
            }
            else // set it with defaults
            {
                SafeSetValue(rk, strName, bDefault.ToString());
            }

            return bDefault;
        }
        private int GetRegValueInt(RegistryKey rk, string strName, int nDefault)
        {
            object objVal = rk.GetValue(strName);
            // Int32.TryParse rejects group separators and decimals, so for GeneralTimeout 25,000
            // or 25000.0 returns the default 25000 and stays in the registry unchanged.
            if (objVal != null && objVal is string)
            {
                int nVal;
                if (Int32.TryParse((string)objVal, out nVal))
                {
                    return nVal;
                }
            }
            else // set it with defaults
            {
                SafeSetValue(rk, strName, nDefault.ToString());
            }

            return nDefault;
        }
        private TimeSpan GetRegValueTimeSpan(RegistryKey rk, string strName, TimeSpan tsDefault)
        {
            object objVal = rk.GetValue(strName);
            if (objVal != null && objVal is string)
            {
                long ticks;
                // The string must be a whole tick count; 864000000000 gives one day, while a text
                // form such as 1.00:00:00 fails and returns the default.
                if (Int64.TryParse((string)objVal, out ticks))
                {
                    // Negative tick counts parse as well and give a negative span.
                    return new TimeSpan(ticks);
                }
            }
            else // set it with defaults
            {
                SafeSetValue(rk, strName, tsDefault.Ticks.ToString());
            }

            return tsDefault;
        }

        private string GetRegValueStr(RegistryKey rk, string strName, string strDefault)
        {
            object objVal = rk.GetValue(strName);
            // Any string is accepted as is, including an empty one; only missing or non-string
            // values fall back and get rewritten.
            if (objVal != null && objVal is string)
            {
                return(string) objVal;
            }
            else // set it with defaults
            {
                SafeSetValue(rk, strName, strDefault);
            }

            return strDefault;
        }
        private double GetRegValueDouble(RegistryKey rk, string strName, double rDefault)
        {
            object objVal = rk.GetValue(strName);
            if (objVal != null && objVal is string)
            {
                double rVal;
                // Invariant culture with NumberStyles.Float matches the R invariant writes, so
                // 0.00635 parses the same in any locale, while 0,00635 fails and returns the
                // default.
                if ( Double.TryParse((string)objVal, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out rVal))
                {
                    return rVal;
                }
            }
            else // set it with defaults
            {
                SafeSetValue(rk, strName, rDefault.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
            }

            return rDefault;
        }
        #endregion

        #region fire events
        /// <summary>
        /// Handlers run on the setter's thread before the setter returns; an exception from a
        /// handler reaches the caller after the field has already changed.
        /// </summary>
        private void FireChanged()
        {
            if (OnPreferencesChanged != null)
            {
                OnPreferencesChanged(this, new EventArgs());
            }
        }
        #endregion

        /// <summary>
        /// Used by the GetRegValue helpers so a failed default write still lets loading continue
        /// with the default; SaveToReg calls SetValue directly and lets its errors propagate.
        /// </summary>
        void SafeSetValue(RegistryKey rk, string nm, string val)
        {
            try
            {
                rk.SetValue(nm, val);
            }
            catch (Exception)
            {
                // oh well.. not much we can do if this fails..
            }
        }
   }
}

/*
 * Checks that Preferences reads its defaults and the target DLL list from the current user's
 * registry, counts the change events its setters raise, and that values saved with SaveToReg reach
 * a new instance. The static constructor points the registry store at a fresh temporary folder
 * before any test uses it, and the test deletes that folder at the end.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Ralronix.CLR.Core;
using Xunit;

namespace Core.Tests
{
    public class PreferencesTests
    {
        static readonly string s_strHome = Path.Combine(Path.GetTempPath(), "CoreTests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Mono keeps HKCU under ~/.mono/registry and reads HOME once at start-up, so the store is
        /// pointed at a temporary folder before the first registry use (Mono only).
        /// </summary>
        static PreferencesTests()
        {
            global::Tests.Shared.UserRegistry.PointAt(s_strHome);
        }

        [Fact]
        public void PreferencesAreKeptInTheRegistry()
        {
            string strDll = Path.Combine(s_strHome, "Target.dll");
            Directory.CreateDirectory(s_strHome);
            // The file only needs to exist; Missing.dll is never created, so that entry is
            // expected to be dropped.
            File.WriteAllText(strDll, "");
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey("Software\\Ralronix\\CLR\\Targets"))
            {
                rk.SetValue("TargetDll1", strDll);
                rk.SetValue("TargetDll2", Path.Combine(s_strHome, "Missing.dll"));
            }

            Preferences prefs = new Preferences();
            Assert.Equal(25000, prefs.GeneralTimeout);
            Assert.Equal(Compensation.COMPENSATION_ALL, prefs.Compensations);
            // missing target DLLs are pruned on load
            Assert.Equal(new string[] { strDll }, prefs.Targets_DllLoadList.ToArray());

            int nChanged = 0;
            prefs.OnPreferencesChanged += delegate { nChanged++; };
            prefs.GeneralTimeout = 30000;
            prefs.GeneralTimeout = 30000;
            prefs.NumSNRBins = 1;
            prefs.DefaultToolingBallRadius = 0.0127;
            // Only two events are expected: the repeated timeout and NumSNRBins = 1 should raise
            // none.
            Assert.Equal(2, nChanged);
            prefs.SaveToReg();

            Preferences prefs2 = new Preferences();
            Assert.Equal(30000, prefs2.GeneralTimeout);
            // NumSNRBins = 1 did not stick, so the new instance still reads 4.
            Assert.Equal(4, prefs2.NumSNRBins);
            Assert.Equal(0.0127, prefs2.DefaultToolingBallRadius);
            // The store lives under the redirected home, with the key path in lower case.
            Assert.True(Directory.Exists(Path.Combine(s_strHome, ".mono/registry/CurrentUser/software/ralronix/clr")));
            Directory.Delete(s_strHome, true);
        }
    }
}

using System;
using System.Reflection;
using Microsoft.Win32;

namespace Tests.Shared
{
    /// <summary>
    /// Mono keeps HKCU under ~/.mono/registry and reads HOME once at start-up, so before the first
    /// registry use the store is pointed at a folder of the test's own (Mono only).
    /// </summary>
    static class UserRegistry
    {
        public static void PointAt(string strFolder)
        {
            Type keyHandler = typeof(Registry).Assembly.GetType("Microsoft.Win32.KeyHandler");
            if (keyHandler != null)
                keyHandler.GetField("user_store", BindingFlags.Static | BindingFlags.NonPublic)
                    .SetValue(null, System.IO.Path.Combine(strFolder, ".mono/registry"));
        }
    }
}

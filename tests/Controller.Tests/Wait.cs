using System;
using System.Collections.Generic;
using System.Threading;
using ArcSecond.Gemini.MathLibCS;

namespace Controller.Tests
{
    static class Wait
    {
        /// <summary>
        /// Waits up to 15 s for an item that matches to be added to a list events fill.
        /// </summary>
        public static T For<T>(List<T> list, Func<T, bool> match) where T : class
        {
            for (int i = 0; i < 1500; i++)
            {
                lock (list)
                {
                    T found = list.Find(x => match(x));
                    if (found != null)
                        return found;
                }
                Thread.Sleep(10);
            }
            throw new TimeoutException("No matching event arrived");
        }

        public static AzElRange Aer(double x, double y, double z)
        {
            return new AzElRange(new AsiPoint3D(x, y, z));
        }
    }
}

namespace Controller.Tests
{
    /// <summary>
    /// Preferences and Session use HKCU; Mono keeps it under ~/.mono/registry, so before the first
    /// registry use it is pointed at a temporary folder.
    /// </summary>
    static class TestRegistry
    {
        static TestRegistry()
        {
            global::Tests.Shared.UserRegistry.PointAt(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ControllerTests-registry-" + System.Guid.NewGuid().ToString("N")));
        }

        public static void Use()
        {
        }
    }
}

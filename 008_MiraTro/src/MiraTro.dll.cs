/*
 * Declares the callback signatures and the cursor enumeration of the MiraTro namespace, plus a
 * global static table that maps strings to integers.
 */
using System;
using System.Collections.Generic;
using Obratec.DataBinding;

internal class StringSwitchTables
{
    /// <summary>
    /// Has no initializer, so it stays null until some code assigns a dictionary.
    /// </summary>
    internal static Dictionary<string, int> 
      Lookup;
}

namespace MiraTro
{
  public delegate void CalPtsSentHandler(double contextID, double projectorID);
  public delegate void DisplayListChangeHandler(double displayContextName);
  /// <summary>
  /// Internal callback that receives the binding source, a path string and event arguments.
  /// </summary>
  internal delegate void FramePropertyChnagedCallback(IBindingSource sender, string path, EventArgs arguments);
  public delegate void GPSFrameStatusHandler(int availableFrames);
  public delegate void GPSReadyHandler(bool ready);
  /// <summary>
  /// Each member has an explicit integer value, so the numbers 0 to 2 stay fixed even if the
  /// members are reordered.
  /// </summary>
  public enum LocatorCursorType : int
  {
    MouseDirect = 0,
    MouseDisplay = 1,
    Tracking = 2,
  }

  public delegate void ProjectionStatusHandler(int availableProjectors);
  internal delegate void PropertyChangedCallback(IBindingSource sender, string text);
  public delegate void ReadyHandler(bool ready);
}

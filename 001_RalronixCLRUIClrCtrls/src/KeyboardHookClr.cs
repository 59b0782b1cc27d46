/*
 * Enumerations for advice status, advice tests, keyboard actions and keyboard hook flags.
 */
using System;
using System.Windows.Forms;



namespace Ralronix.CLR.UI.ClrCtrls
{
    #region Enum definitions...

    public enum AdviseStatusState : int
    {
        Unknown,
        OK,
        Warning,
        Serious,
    }

    /// <summary>
    /// SelfTest starts at 1, so FlipTest is 2, LOSeparationAdjustment is 3, and no member is 0.
    /// </summary>
    public enum AdviseStatusTest : int
    {
        SelfTest = 1,
        FlipTest,
        LOSeparationAdjustment,
    }

    public enum KeyboardAction : int
    {
        FocusRed,
        FocusIR,
        AutoFocus,
        MoveIncrement,
        VersionInfo,
    }

    /// <summary>
    /// Bit flags meant to be combined. HookAll sets bits 0x01 to 0x10, while the named flags cover
    /// 0x02 to 0x10.
    /// </summary>
    [Flags]
    public enum KeyboardHookFlags : int
    {
        HookNone = 0,
        HookBeamSteering = 0x02,
        HookActiveFocus = 0x04,
        HookAutoFocus = 0x08,
        HookVersionInfo = 0x10,
        HookAll = 0x1F,
    }

    #endregion 
}

using System;
using System.Windows.Forms;

namespace Ralronix.CLR.UI.ClrCtrls
{
    /// <summary>
    /// Base of the keyboard hooks. A hook only sees keys while Enabled is set.
    /// </summary>
    public class KeyboardHook
    {
        bool _bEnabled = false;

        public virtual bool Enabled
        {
            get { return _bEnabled; }
            set { _bEnabled = value; }
        }
    }

    /// <summary>
    /// Event data of KeyboardHookClr. The increments are in radians and are set only for
    /// MoveIncrement.
    /// </summary>
    public class KeyboardClrEventArgs : EventArgs
    {
        public KeyboardAction Action;
        public double AzIncrement;
        public double ElIncrement;

        public KeyboardClrEventArgs(KeyboardAction action, double rAzIncrement, double rElIncrement)
        {
            Action = action;
            AzIncrement = rAzIncrement;
            ElIncrement = rElIncrement;
        }
    }

    /// <summary>
    /// Keyboard hook of the CLR windows. It watches the keys pressed in this application's own
    /// windows through a message filter (there is no system-wide hook here). With
    /// HookBeamSteering in HookMask, Ctrl+arrow keys raise MoveIncrement by one step
    /// (Ctrl+Shift+arrow: ten steps).
    /// </summary>
    public class KeyboardHookClr : KeyboardHook, IMessageFilter
    {
        const int WM_KEYDOWN = 0x0100;
        const int WM_SYSKEYDOWN = 0x0104;

        static KeyboardHookClr s_instance = null;

        public static KeyboardHookClr Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new KeyboardHookClr();
                }
                return s_instance;
            }
        }

        KeyboardHookFlags _mask = KeyboardHookFlags.HookAll;
        double _rStep = 0.0005;                                     // radians per key press

        public event EventHandler<KeyboardClrEventArgs> OnKeyboardEvent;

        protected KeyboardHookClr()
        {
        }

        public KeyboardHookFlags HookMask
        {
            get { return _mask; }
            set { _mask = value; }
        }

        /// <summary>
        /// Angle in radians one arrow key press moves the beam.
        /// </summary>
        public double StepSize
        {
            get { return _rStep; }
            set { _rStep = value; }
        }

        public override bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                if (value != base.Enabled)
                {
                    if (value)
                        Application.AddMessageFilter(this);
                    else
                        Application.RemoveMessageFilter(this);
                }
                base.Enabled = value;
            }
        }

        /// <summary>
        /// True takes the key away from the window it was meant for.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg != WM_KEYDOWN && m.Msg != WM_SYSKEYDOWN)
                return false;
            return HandleKey((Keys)((int)m.WParam.ToInt64() & 0xFFFF) | Control.ModifierKeys);
        }

        /// <summary>
        /// Turns one key (with its modifiers) into a keyboard event. Returns true when the key
        /// was used.
        /// </summary>
        public bool HandleKey(Keys keyData)
        {
            if (!Enabled || (_mask & KeyboardHookFlags.HookBeamSteering) == 0 || (keyData & Keys.Control) == 0)
                return false;

            double rStep = ((keyData & Keys.Shift) != 0) ? _rStep * 10 : _rStep;
            double rAz = 0, rEl = 0;
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Left: rAz = -rStep; break;
                case Keys.Right: rAz = rStep; break;
                case Keys.Up: rEl = rStep; break;
                case Keys.Down: rEl = -rStep; break;
                default: return false;
            }

            EventHandler<KeyboardClrEventArgs> handler = OnKeyboardEvent;
            if (handler == null)
                return false;
            handler(this, new KeyboardClrEventArgs(KeyboardAction.MoveIncrement, rAz, rEl));
            return true;
        }
    }
}

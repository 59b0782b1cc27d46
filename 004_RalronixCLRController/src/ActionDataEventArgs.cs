/*
 * Event arguments that carry one ActionData value to event handlers.
 */
using System;

namespace Ralronix.CLR.Controller
{
    public class ActionDataEventArgs : EventArgs
    {
        public ActionData Data;
        public ActionDataEventArgs(ActionData d)
        {
            Data = d;
        }
    }
}

/*
 * Abstract action base that creates its own ActionCfg instance when constructed.
 */
using System;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Controller
{
    public abstract class ClientAction : Action
    {
        private ActionCfg _cfg;

        public ClientAction()
        {
            _cfg = new ActionCfg();
        }
    }
}

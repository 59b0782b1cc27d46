/*
 * Carries one parsed ClrTransaction to OnParsedTransaction event handlers.
 */
using System;

namespace Ralronix.CLR.Comm
{
    public class TxnEventArgs : EventArgs
    {
        public ClrTransaction Txn;

        public TxnEventArgs(ClrTransaction txn) 
        { 
            Txn = txn; 
        }
    }
}

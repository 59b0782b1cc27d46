using System;
using Ralronix.CLR.Core;
using Ralronix.CLR.Comm;

namespace Ralronix.CLR.Controller
{
    public class ClrEventArgs : EventArgs
    {
        public int TransID;
        public bool Success = true;
        public ClrCode Code = ClrCode.ApiCommand;
        /// <summary>
        /// The error defaults to unknown and is replaced when the transaction carries a TxnError,
        /// or by NoError when it succeeded.
        /// </summary>
        public TxnError Error = new TxnError(ClrError.Gen_Unknown, ClrController.ErrorLookup(ClrError.Gen_Unknown));
        public ClrEventArgs(ClrTransaction txn)
            : base()
        {
            Success = txn.Success;
            TransID = txn.TransID;
            Code = txn.ClrCode;
            // A failed transaction of another payload type keeps the default error.
            if (txn is ClrTransaction<TxnError>)
                Error = ((ClrTransaction<TxnError>)txn).Transaction;
            else if (Success)
                Error = new TxnError(ClrError.NoError, ClrController.ErrorLookup(ClrError.NoError));
        }
    }

    public class ClrEventArgsTxn<T> : ClrEventArgs where T:Txn, new()
    {
        public T   Txn;
        public ClrEventArgsTxn(ClrTransaction txn)
            :base(txn)
        {
            // An error reply gets an empty payload (no position, no data), so handlers that read
            // Txn finish with the reply's error; another payload type leaves Txn null.
            if (txn is ClrTransaction<T>)
                Txn = ((ClrTransaction<T>)txn).Transaction;
            else if (txn is ClrTransaction<TxnError>)
                Txn = new T();
        }
    }

    public class EventArgsClrTxn : EventArgs
    {
        public ClrTransaction Txn;
        public EventArgsClrTxn(ClrTransaction txn)
            : base()
        {
            Txn = txn;
        }
    }
}

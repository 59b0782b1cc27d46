using System.IO;
using Ralronix.CLR.Comm;
using Ralronix.CLR.Core;
using Xunit;

namespace Comm.Tests
{
    /// <summary>
    /// Sends transactions through Comm's own framing: ToBytes, then TransactionParser.
    /// </summary>
    static class Wire
    {
        public static ClrTransaction Parse(byte[] bytes)
        {
            TransactionParser parser = new TransactionParser();
            ClrTransaction parsed = null;
            parser.OnParsedTransaction += delegate(object sender, TxnEventArgs e) { parsed = e.Txn; };
            MemoryStream stm = new MemoryStream(bytes);
            parser.Stream = stm;
            while (stm.Position < stm.Length)
                parser.DataAvailable();
            return parsed;
        }

        /// <summary>
        /// Packs the payload under the code, parses it back and checks that the parser chose the
        /// same payload type.
        /// </summary>
        public static T RoundTrip<T>(ClrCode code, T payload) where T : Txn, new()
        {
            ClrTransaction<T> txn = new ClrTransaction<T>(code, payload);
            txn.TransID = 42;
            ClrTransaction parsed = Parse(txn.ToBytes());
            ClrTransaction<T> typed = Assert.IsType<ClrTransaction<T>>(parsed);
            Assert.Equal(code, typed.ClrCode);
            Assert.Equal(42, typed.TransID);
            Assert.True(typed.Success);
            return typed.Transaction;
        }
    }
}

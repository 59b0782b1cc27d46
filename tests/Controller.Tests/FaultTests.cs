using System.Collections.Generic;
using System.IO;
using Ralronix.CLR.Comm;
using Ralronix.CLR.Controller;
using Ralronix.CLR.Core;
using Xunit;

namespace Controller.Tests
{
    public class FaultTests
    {
        public FaultTests()
        {
            TestRegistry.Use();
        }

        [Fact]
        public void AnErrorReplyToAMeasureReachesListenersWithoutThrowing()
        {
            Session session = new Session();
            ClrController ctl = new ClrController(session);
            List<EventArgsClrTxn> all = new List<EventArgsClrTxn>();
            ctl.OnClrTransaction += delegate(object s, EventArgsClrTxn e) { all.Add(e); };
            ClrTransaction<TxnError> reply = new ClrTransaction<TxnError>(ClrCode.Measure,
                new TxnError(ClrError.TB_ERROR_NO_CANDIDATE, "no candidate"));
            reply.TransID = 7;
            reply.Success = false;

            // The reply arrives through the session's parser as from the receive thread.
            session.Connection.Parser.Stream = new MemoryStream(reply.ToBytes());
            session.Connection.Parser.DataAvailable();

            Assert.Single(all);
            Assert.Equal(7, all[0].Txn.TransID);
            Assert.Equal(ClrError.TB_ERROR_NO_CANDIDATE, ((ClrTransaction<TxnError>)all[0].Txn).Transaction.ErrorCode);
        }

        [Fact]
        public void ErrorLookupFindsTheTextOfAnErrorKnownUnderSeveralNames()
        {
            // STOPPED is also UserCancelled, CancelCommand, ...; its text is under STOPPED.
            Assert.Equal("Stopped.", ClrController.ErrorLookup(ClrError.UserCancelled));
        }
    }
}

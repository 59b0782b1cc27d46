using System;
using System.Collections.Generic;
using System.Linq;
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
            // An error payload is packed under the Measure code with id 7 and Success set false.
            ClrTransaction<TxnError> reply = new ClrTransaction<TxnError>(ClrCode.Measure,
                new TxnError(ClrError.TB_ERROR_NO_CANDIDATE, "no candidate"));
            reply.TransID = 7;
            reply.Success = false;

            // The reply arrives through the session's parser as from the receive thread.
            session.Connection.Parser.Stream = new MemoryStream(reply.ToBytes());
            // The stream holds exactly one reply, so a single DataAvailable call is expected to
            // parse it. The listener runs on this thread, which is why the list needs no lock.
            session.Connection.Parser.DataAvailable();

            // Exactly one transaction event must arrive, and no exception may escape
            // DataAvailable.
            Assert.Single(all);
            Assert.Equal(7, all[0].Txn.TransID);
            Assert.Equal(ClrError.TB_ERROR_NO_CANDIDATE, ((ClrTransaction<TxnError>)all[0].Txn).Transaction.ErrorCode);
        }

        [Fact]
        public void AnEdgeSearchTheControllerRefusesEndsWithTheError()
        {
            EdgeSearchAction action = new EdgeSearchAction();
            List<ActionDataEventArgs> done = new List<ActionDataEventArgs>();
            action.OnActionComplete += delegate(object s, ActionDataEventArgs e) { done.Add(e); };

            // Not connected: the request is refused at once.
            action.Execute(new ClrController(new Session()));

            Assert.Equal(ClrError.Disconnected, Assert.Single(done).Data.ErrorCode);
        }

        [Fact]
        public void ScriptLinesOfScanActionsAreRead()
        {
            FastMetrologyAction metrology = new FastMetrologyAction();
            // The two SCAN POINT lines carry azimuths 1 and 3. ScanPoints holds them in radians,
            // so converting back and rounding to 9 places compares them as degrees 1.0 and 3.0.
            Assert.True(metrology.SetParameters(new[] { "FastMetrology", "L", "1", "10", "0.5",
                "SCAN POINT,1,2,3000,0,0,0,0,0,0,0", "SCAN POINT,3,4,3000,0,0,0,0,0,0,0" }));
            Assert.Equal(new[] { 1.0, 3.0 }, metrology.ScanPoints.Select(p => Math.Round(p.Az * 180 / Math.PI, 9)));

            UserScanAction scan = new UserScanAction(false);
            Assert.True(scan.SetParameters(new[] { "UserScan", "L", "30", "false", "SCAN LINE,1,2,3000,4,5,3000,0.1,1,96,true" }));
            // One SCAN LINE entry must yield exactly one scan line.
            Assert.Single(scan.ScanLines);
        }

        [Fact]
        public void ErrorLookupFindsTheTextOfAnErrorKnownUnderSeveralNames()
        {
            // STOPPED is also UserCancelled, CancelCommand, ...; its text is under STOPPED.
            Assert.Equal("Stopped.", ClrController.ErrorLookup(ClrError.UserCancelled));
        }
    }
}

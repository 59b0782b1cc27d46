/*
 * Checks that a HostBroadcastListener finds a host on the fixture's port, and that a Session
 * connected to it finishes its connect-time queries. Those queries must report version, position,
 * environment and linearity values equal to the Instrument constants. A second test checks that a
 * refused SetPosition comes back as a TxnError reply, leaving the connection open and later
 * transactions working. xUnit gives both tests one shared StandInFixture, and each test
 * disconnects in a finally block.
 */
using System;
using System.Net;
using System.Threading;
using ClrInstrument;
using Ralronix.CLR.Comm;
using Ralronix.CLR.Core;
using Xunit;

namespace Comm.Tests
{
    public class ConnectTests : IClassFixture<StandInFixture>
    {
        private readonly StandInFixture _standIn;

        public ConnectTests(StandInFixture standIn)
        {
            _standIn = standIn;
        }

        [Fact]
        public void FindsTheInstrumentConnectsAndRunsTheConnectQueries()
        {
            HostBroadcastListener listener = new HostBroadcastListener();
            listener.Start();
            ClrHostEntry host = null;
            try
            {
                // Polls up to 100 times with a 100 ms sleep, so discovery has about 10 seconds,
                // and stops as soon as a host with the fixture's port is found.
                for (int i = 0; i < 100 && host == null; i++)
                {
                    Thread.Sleep(100);
                    // Find runs under a lock on ActiveHosts. Matching on Port picks out the
                    // fixture's entry even if other hosts are in the list.
                    lock (listener.ActiveHosts)
                        host = listener.ActiveHosts.Find(h => h.Port == _standIn.Port);
                }
            }
            finally
            {
                // Stopping in finally shuts the listener even if polling throws. A host that never
                // appears then fails at Assert.NotNull below.
                listener.Stop();
            }
            Assert.NotNull(host);
            Assert.Equal(StandInFixture.HostName, host.HostName);
            Assert.Equal(IPAddress.Loopback, host.IPAddr);

            Session session = new Session();
            ManualResetEvent available = new ManualResetEvent(false);
            TxnClrPosition position = null;
            // Both handlers are attached before Connect. The test expects OnAvailable and a
            // TxnNewPositionClr transaction during connecting, though it sends no request itself,
            // so a later subscription could miss them.
            session.OnAvailable += delegate { available.Set(); };
            session.OnReceivedTransaction += delegate(object sender, TxnEventArgs e)
            {
                // Only new-position transactions are kept; the cast to the generic form reaches
                // the TxnClrPosition payload.
                if (e.Txn.ClrCode == ClrCode.TxnNewPositionClr)
                    position = ((ClrTransaction<TxnClrPosition>)e.Txn).Transaction;
            };
            session.Connection.Connect(new IPEndPoint(host.IPAddr, host.Port), host.HostName);
            try
            {
                // WaitOne returns false after 15 seconds, so a connect that never completes fails
                // with this message instead of blocking the test.
                Assert.True(available.WaitOne(15000), "the connect-time queries did not complete");
                Assert.True(session.Connection.Initialized);
                Assert.False(session.IsBusy);
                Assert.False(session.InGroup);

                TxnVersion version = session.Version;
                Assert.Equal(Instrument.VersionMajor, version.MajorVersion);
                Assert.Equal(Instrument.VersionMinor, version.MinorVersion);
                Assert.Equal(Instrument.VersionRevision, version.Revision);
                Assert.Equal(TxnVersion.VersionType.Release, version.VerType);

                Assert.Equal(Instrument.InitialRange, position.Range);
                Assert.Equal(Instrument.InitialAz, position.Az);
                Assert.Equal(Instrument.InitialEl, position.El);
                Assert.Equal(Instrument.InitialTemperatureAir, session.MostRecentEnvironment.TemperatureAir);
                Assert.Equal(Instrument.InitialLinearity, session.MostRecentLinearity);
                Assert.NotEqual(DateTime.MinValue, session.LastConnectTime);
            }
            finally
            {
                // Disconnecting in finally closes the connection even when an assertion above
                // fails.
                session.Connection.Disconnect();
            }
        }

        [Fact]
        public void RefusedTransactionComesBackAsAnErrorAndTheConnectionStays()
        {
            Session session = new Session();
            ManualResetEvent available = new ManualResetEvent(false);
            session.OnAvailable += delegate { available.Set(); };
            // Connects straight to loopback on the fixture's port, skipping discovery.
            session.Connection.Connect(new IPEndPoint(IPAddress.Loopback, _standIn.Port), StandInFixture.HostName);
            try
            {
                Assert.True(available.WaitOne(15000), "the connect-time queries did not complete");

                // a range beyond the focus limits is refused
                ClrTransaction<TxnClrPosition> move = new ClrTransaction<TxnClrPosition>(ClrCode.SetPosition);
                // 1000.0 is the range that the comment above calls beyond the focus limits.
                move.Transaction.Set(1000.0, 0.2, 0.1);
                // SendTxnBlock waits up to 10000 ms and returns the reply transaction.
                ClrTransaction reply = session.SendTxnBlock(move, 10000);

                // The refusal comes back as a TxnError reply that keeps the request's code,
                // SetPosition, with Success false.
                ClrTransaction<TxnError> error = Assert.IsType<ClrTransaction<TxnError>>(reply);
                Assert.False(error.Success);
                Assert.Equal(ClrCode.SetPosition, error.ClrCode);
                Assert.Equal(ClrError.INVALIDARG, error.Transaction.ErrorCode);
                Assert.True(session.Connection.Connected);
                Assert.False(session.IsBusy);

                // the session goes on working, and the refused move changed nothing
                reply = session.SendTxnBlock(new ClrTransaction<TxnClrPosition>(ClrCode.GetPosition), 10000);
                ClrTransaction<TxnClrPosition> pos = Assert.IsType<ClrTransaction<TxnClrPosition>>(reply);
                // The range still equals InitialRange, which shows that the refused move was not
                // applied.
                Assert.Equal(Instrument.InitialRange, pos.Transaction.Range);
            }
            finally
            {
                session.Connection.Disconnect();
            }
        }
    }
}

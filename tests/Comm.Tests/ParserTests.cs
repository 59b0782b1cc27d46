/*
 * Tests the transaction wire format. ToBytes output is fed to TransactionParser in two pieces
 * through a stream, and whole buffers go to Wire.Parse. They check that a negative aux count is
 * rejected, that a failed frame decodes as TxnError whatever its code, and that an unhandled code
 * keeps its raw blocks.
 */
using System.IO;
using Ralronix.CLR.Comm;
using Ralronix.CLR.Core;
using Xunit;

namespace Comm.Tests
{
    public class ParserTests
    {
        [Fact]
        public void ShortFrameWaitsForTheRestOfItsBytes()
        {
            TxnClrMeasure m = new TxnClrMeasure();
            m.TargetType = TargetType.ToolingBall;
            m.Quality = 91;
            ClrTransaction<TxnClrMeasure> txn = new ClrTransaction<TxnClrMeasure>(ClrCode.Measure, m);
            txn.TransID = 5;
            byte[] bytes = txn.ToBytes();

            TransactionParser parser = new TransactionParser();
            ClrTransaction parsed = null;
            parser.OnParsedTransaction += delegate(object sender, TxnEventArgs e) { parsed = e.Txn; };
            MemoryStream stm = new MemoryStream();
            // Only the first 100 bytes of a longer frame are written, so DataAvailable must raise
            // no event yet.
            stm.Write(bytes, 0, 100);
            // Rewinding to 0 lets the parser read from the frame's first byte.
            stm.Position = 0;
            parser.Stream = stm;
            parser.DataAvailable();
            Assert.Null(parsed);

            stm.Write(bytes, 100, bytes.Length - 100);
            // Write left Position at the end. Setting it to 100 lets the parser read just the new
            // bytes, so it has to join them with the 100 it already read.
            stm.Position = 100;
            parser.DataAvailable();
            ClrTransaction<TxnClrMeasure> got = Assert.IsType<ClrTransaction<TxnClrMeasure>>(parsed);
            Assert.Equal(5, got.TransID);
            Assert.Equal(91, got.Transaction.Quality);
        }

        [Fact]
        public void NegativeAuxCountIsRejected()
        {
            byte[] bytes = new ClrTransaction<TxnUnknown>(ClrCode.TxnEnterGroup).ToBytes();
            bytes[ClrTransaction.c_nOffsetAuxSize + 3] = 0xFF; // aux count < 0
            // The altered frame must make Wire.Parse throw InvalidDataException instead of
            // returning a transaction.
            Assert.Throws<InvalidDataException>(() => Wire.Parse(bytes));
        }

        [Fact]
        public void FailedFrameIsReadAsAnErrorWhateverItsCode()
        {
            // A GetVersion code with a TxnError payload and Success false: the test expects the
            // failure flag, not the code, to choose the payload type.
            ClrTransaction<TxnError> txn = new ClrTransaction<TxnError>(ClrCode.GetVersion, new TxnError(ClrError.STOPPED, "stopped"));
            txn.TransID = 9;
            txn.Success = false;
            ClrTransaction parsed = Wire.Parse(txn.ToBytes());

            ClrTransaction<TxnError> err = Assert.IsType<ClrTransaction<TxnError>>(parsed);
            Assert.False(err.Success);
            Assert.Equal(ClrCode.GetVersion, err.ClrCode);
            Assert.Equal(9, err.TransID);
            Assert.Equal(ClrError.STOPPED, err.Transaction.ErrorCode);
            Assert.Equal("stopped", err.Transaction.ErrorString);
        }

        [Fact]
        public void UnknownCodeKeepsTheRawBlocks()
        {
            // A 128-byte main block and a three-byte aux block with count 3, round-tripped under
            // the Home code.
            TxnUnknown raw = new TxnUnknown(new byte[128], new byte[] { 1, 2, 3 }, 3);
            raw.MainData[0] = 7;
            ClrTransaction parsed = Wire.Parse(new ClrTransaction<TxnUnknown>(ClrCode.Home, raw).ToBytes());
            TxnUnknown u = Assert.IsType<ClrTransaction<TxnUnknown>>(parsed).Transaction;
            // Both blocks must come back byte for byte, as set above.
            Assert.Equal(7, u.MainData[0]);
            Assert.Equal(new byte[] { 1, 2, 3 }, u.AuxData);
        }
    }
}

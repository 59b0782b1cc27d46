/*
 * Reassembles transactions from a byte stream with a two-state machine. It first collects a
 * fixed-size header and reads the auxiliary byte count from it, then collects that many more bytes
 * before building a typed ClrTransaction and raising OnParsedTransaction. DataAvailable is called
 * whenever the stream has bytes; each call reads what it can and remembers the position, so one
 * transaction may span many calls. Stream must be assigned before the first call, and assigning it
 * resets the state. TxnStop, a transaction whose main data is a single int, is also defined here.
 */
using System;
using System.IO;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
    /// <summary> 
    /// Parses events from a byte stream
    /// </summary>
    public class TransactionParser
    {
        private Stream _stm;

        private int     _nBufferPos			= 0;
        /// <summary>
        /// Grows to header plus aux size when needed and is never shrunk, so later small
        /// transactions reuse the larger array.
        /// </summary>
        private byte[]  _txnBuffer;
        private int		_nAuxByteCount		= 0;

        public TransactionParser()
        {
            // assume main buffer size of 144 at first
            _txnBuffer  = new byte[ClrTransaction.c_nHeaderSize];
        }

        public Stream Stream 
        { 
            set
            {
                _stm = value;
                Reset();
            }
        }

        public void Reset() 
        {
            // Takes the same instance lock as DataAvailable, so a reset cannot land midway through
            // a read.
            lock(this)
            {
                _nBufferPos		= 0; 
                _state		= State.ReadingTxn;
            }
        }
        
        private enum State 
        {
		    ReadingTxn, 
		    ReadingAux, 
	    }

	    private State _state;

        public void DataAvailable() 
        {
            lock(this)
            {

		        if (_state == State.ReadingTxn) 
                {
                    // reading transaction
                    int bytesRead = _stm.Read(_txnBuffer, _nBufferPos, ClrTransaction.c_nHeaderSize - _nBufferPos);
                    _nBufferPos += bytesRead;
                    if (_nBufferPos == ClrTransaction.c_nHeaderSize) 
                    {
                        // if we've read them all, either move to aux or fire transaction
                        BytePeeker peeker = new BytePeeker(_txnBuffer);
                        _nAuxByteCount = peeker.PeekInt(ClrTransaction.c_nOffsetAuxSize);

                        // Rejects negative counts and counts whose sum with the header size would
                        // overflow int, before the buffer is sized from that sum.
                        if (_nAuxByteCount < 0 || _nAuxByteCount > int.MaxValue - ClrTransaction.c_nHeaderSize)
                        {
                            throw new InvalidDataException(string.Format("Invalid auxiliary byte count {0} in transaction header.", _nAuxByteCount));
                        }

                        // With no aux data the header alone is the transaction; the state stays
                        // ReadingTxn, so the aux block below is skipped.
                        if (_nAuxByteCount == 0) 
                        {
                            FireTxn();
                            _nBufferPos = 0;
                        } 
                        else 
                        {
                            // make sure our buffer is big enough for the aux buffer
                            if (_txnBuffer.Length < _nAuxByteCount + ClrTransaction.c_nHeaderSize) 
                            {
                                byte[] newBuf = new byte[_nAuxByteCount + ClrTransaction.c_nHeaderSize];
                                Array.Copy(_txnBuffer, newBuf, ClrTransaction.c_nHeaderSize);
                                _txnBuffer = newBuf;
                            }
                            // There is no else below: after this switch, the aux block runs in the
                            // same call and starts reading right after the header.
                            _state = State.ReadingAux;
                        }
                    }
                }

                if (_state == State.ReadingAux) 
                {
                    // Reads toward header plus aux size, the same target that the completion check
                    // below tests.
                    int bytesRead = _stm.Read(_txnBuffer, _nBufferPos, _nAuxByteCount + ClrTransaction.c_nHeaderSize - _nBufferPos);
                    _nBufferPos += bytesRead;
                    if (_nBufferPos == _nAuxByteCount + ClrTransaction.c_nHeaderSize) 
                    {
                        // need to fire the transaction
                        FireTxn();
                        _nBufferPos = 0;

                        // move back to reading txns state
                        _nAuxByteCount = 0;
                        // Returning to ReadingTxn with position 0 makes the next bytes land at the
                        // start of the buffer as a new header.
                        _state = State.ReadingTxn;
                    }
                }
            }
        }

        public event EventHandler<TxnEventArgs> OnParsedTransaction;

        /// <summary>
        /// Called inside the DataAvailable lock and before the position is reset, so CreateTxn sees
        /// a complete buffer; the next transaction is then read into the same array.
        /// </summary>
        private void FireTxn() 
        {
            ClrTransaction txn = CreateTxn();
            if (OnParsedTransaction != null) 
            {
                OnParsedTransaction(this, new TxnEventArgs(txn));
            }
        }

        private ClrTransaction CreateTxn() 
        {
            BytePeeker peeker = new BytePeeker(_txnBuffer);
            // The first int of the header is decoded by ClrTransaction into a success flag and a
            // ClrCode.
            int hr = peeker.PeekInt(0);

            ClrCode clrCode = ClrTransaction.ClrCodeFromHresult(hr);
            // Any failure value becomes a TxnError transaction, whatever the code.
            if (!ClrTransaction.SuccessFromHresult(hr))
            {
                return new ClrTransaction<TxnError>(_txnBuffer);
            }

            switch (clrCode) 
            {
                case ClrCode.VersionGet:
                    return new ClrTransaction<TxnVersion>(_txnBuffer);
                case ClrCode.TargetGet:
                    return TxnClrConfiguration.CreateTxn(_txnBuffer);
                case ClrCode.InputParmsGet:
                    return TxnClrConfiguration.CreateTxn(_txnBuffer);
                case ClrCode.PositionGet:
                case ClrCode.PositionSet:
                case ClrCode.InitPositionGet:
                case ClrCode.InitPositionSet:
                case ClrCode.OffsetPositionsSetToCurrent:
                case ClrCode.PositionUpdate:
                    return new ClrTransaction<TxnClrPosition>(_txnBuffer);
                case ClrCode.MeasureInputParmsGet:
                    // The target type is read as an enum at byte offset 84 of the buffer and picks
                    // the measure layout; target types not listed fall back to TxnClrMeasure.
                    TargetType targetTypeMIP = (TargetType)peeker.PeekEnum(84);
                    switch (targetTypeMIP) 
                    {
                        case TargetType.TrihedralWand:
                            return new ClrTransaction<TxnClrMeasureTrihedral>(_txnBuffer);
                        case TargetType.CalibrationFixture:
                        case TargetType.SingleProbe:
                        case TargetType.SingleProbeNoStop:
                        case TargetType.SingleProbeDirect:
                        case TargetType.CalibrationBarFixture:
                            return new ClrTransaction<TxnClrMeasure>(_txnBuffer);
                        case TargetType.Scanlines:
                            return new ClrTransaction<TxnClrMeasure<MeasureInputParmsScanlines,MeasureSpiralData>>(_txnBuffer);
                        case TargetType.PatternMetrology:
                            return new ClrTransaction<TxnClrMeasure<MeasureInputParmsPatternMetrology,MeasureAuxUserPatternMetrologyData>>(_txnBuffer);

                        default:
					        return new ClrTransaction<TxnClrMeasure>(_txnBuffer);
                    }
                case ClrCode.MeasureResultGet:
                    // Only Tape results get a dedicated layout here; every other target type uses
                    // TxnClrMeasure.
                    TargetType targetTypeMR = (TargetType)peeker.PeekEnum(84);
                    switch (targetTypeMR) 
                    {
                        case TargetType.Tape:
                            return new ClrTransaction<TxnClrMeasure<MeasureInputParmsTape,MeasureAuxTapeData>>(_txnBuffer);
                        default:
					        return new ClrTransaction<TxnClrMeasure>(_txnBuffer);
                    }
                case ClrCode.ScanGet:
                case ClrCode.ScanSet:
                    return new ClrTransaction<TxnClrScan>(_txnBuffer);
                case ClrCode.SectionCutResultGet:
                    return new ClrTransaction<TxnClrSectionCut>(_txnBuffer);
                case ClrCode.ScanData:
                    return new ClrTransaction<TxnClrScanData>(_txnBuffer);
                case ClrCode.StareScanData:
                    return new ClrTransaction<TxnClrStareScanData>(_txnBuffer);
                case ClrCode.FocusLimitsGet:
                case ClrCode.FocusLimitsSet:
                    return new ClrTransaction<TxnClrFocusLimits>(_txnBuffer);
                case ClrCode.LinearizationGet:
                case ClrCode.LinearizationResult:
                    return new ClrTransaction<TxnClrLinearization>(_txnBuffer);
                case ClrCode.ConfigIdsGet:
                    return new ClrTransaction<TxnConfigIds>(_txnBuffer);
                case ClrCode.LaserIntensityCorrectionGet:
                case ClrCode.LaserIntensityCorrectionSet:
                    return new ClrTransaction<TxnLaserIntensity>(_txnBuffer);
                case ClrCode.EnvironmentGet:
                case ClrCode.EnvironmentSet:
                    return new ClrTransaction<TxnClrEnvironment>(_txnBuffer);
                case ClrCode.CameraFocusGet:
                case ClrCode.CameraFocusSet:
                    return new ClrTransaction<TxnClrCameraFocus>(_txnBuffer);
                case ClrCode.CameraZoomGet:
                case ClrCode.CameraZoomSet:
                    return new ClrTransaction<TxnClrCameraZoom>(_txnBuffer);
                case ClrCode.CameraZoomFactorGet:
                    return new ClrTransaction<TxnClrCameraZoomFactor>(_txnBuffer);
                case ClrCode.FocusStageGet:
                case ClrCode.FocusStageSet:
                case ClrCode.FocusStageMove:
                    return new ClrTransaction<TxnClrFocusStage>(_txnBuffer);
                case ClrCode.ChartResult:
                    return new ClrTransaction<TxnClrChart>(_txnBuffer);
                case ClrCode.ProbeImagesGet:
                case ClrCode.ProbeImagesResult:
                    return new ClrTransaction<TxnClrSigProc>(_txnBuffer);

			    case ClrCode.ProbeExtensionInputParmsGet:
			    case ClrCode.ProbeExtensionResultGet:
                    return new ClrTransaction<TxnClrExtProbes>(_txnBuffer);
			    case ClrCode.CameraAutoFocus:
                    return new ClrTransaction<TxnClrCameraAutoFocus>(_txnBuffer);
			    case ClrCode.ScannerInfoGet:
                    return new ClrTransaction<TxnClrScannerInfo>(_txnBuffer);
			    case ClrCode.EnableRedLaserFocus:
                    return new ClrTransaction<TxnClrEnableRedLaserFocus>(_txnBuffer);
                // Codes without a case still produce a transaction, typed as TxnUnknown, rather
                // than failing.
                default:
                    return new ClrTransaction<TxnUnknown>(_txnBuffer);
            }
        }
    }

    /// <summary>
    /// Stop request whose 4-byte main data is the single int StopTID.
    /// </summary>
    public class TxnStop : Txn
    {
        private const int c_nBinarySize = 4;

        public int StopTID;

        public TxnStop() {}
        public TxnStop(int nStopTID) { StopTID = nStopTID; }

        public override void PackMainData(BytePacker bp)
        {
            bp.PackInt(StopTID);
        }

        public override void UnpackMainData(ByteUnpacker bu)
        {
            StopTID = bu.UnpackInt();
        }
    }
}

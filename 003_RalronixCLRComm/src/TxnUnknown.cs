using System;

using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
    /// <summary>
    /// The main block is kept raw at a fixed 128 bytes, and the aux block is kept raw at whatever
    /// length was received.
    /// </summary>
    public class TxnUnknown : Txn
    {
		// main data has a fixed size of 128 bytes; the config structure size may vary
        byte[] _arrMain;
        byte[] _arrAux;

		public TxnUnknown()
		{}

		public TxnUnknown( byte[] byteMain, byte[] byteAux, int nAuxSize)
		{
            _arrMain = new byte[ClrTransaction.c_nMainSize];
            // byteMain must hold at least 128 bytes, and byteAux at least nAuxSize bytes when
            // nAuxSize is positive.
            Array.Copy(byteMain, _arrMain, ClrTransaction.c_nMainSize);
            if(nAuxSize > 0)
            {
                _arrAux = new byte[nAuxSize];
                Array.Copy(byteAux, _arrAux, nAuxSize);
            }
		}

        // dangerous but convenient to access raw memory
        public byte[] MainData
        {
            [System.Diagnostics.DebuggerStepThroughAttribute()]
            get		{	return(_arrMain);	}
            [System.Diagnostics.DebuggerStepThroughAttribute()]
            set	
            {
                // Any non-null array that is not exactly 128 bytes is rejected, so the fixed main
                // size is kept.
                if( value != null && value.Length != ClrTransaction.c_nMainSize)
                    throw new Exception("MainData size mismatch");

                if( value == null)
                    _arrMain =null;
                else
                    _arrMain	=	value;
            }
        }
        public virtual byte[] AuxData
        {
            [System.Diagnostics.DebuggerStepThroughAttribute()]
            get		{	return(_arrAux);	}
            [System.Diagnostics.DebuggerStepThroughAttribute()]
            set	
            { 
                if(value == null)
                    _arrAux =null;
                else
                    _arrAux	=	value; 
            }
        }

		/// <summary>
		/// Mainly used to send messages from one computer
		/// to another; we directly pack / unpack the data
		/// contained here directly into a binary array
		/// </summary>
		public override void PackMainData(BytePacker bp)
		{
            // just dump the data into the buffer
            if( _arrMain != null)
                bp.PackBytes(_arrMain);
            else
                bp.PackZeros(ClrTransaction.c_nMainSize);
		}
        /// <summary>
        /// Pack only valid for configuration structures with a single
        /// vararraylength that specifies how many radii or zoom factors
        /// </summary>
        public override void PackAuxData(BytePacker bp)
        {
            // just dump the data into the buffer
            if( _arrAux != null)
                bp.PackBytes(_arrAux);
        }

        /// <summary>
        /// Zero when there is no aux array, so nothing is written for it.
        /// </summary>
        public override int AuxDataSize
        {
            get {
                if(_arrAux != null)
                    return _arrAux.Length;
                else
                    return 0;
            }
        }

		/// <summary>
		/// Unpack the data that was sent from another computer
		/// </summary>
		public override void UnpackMainData(ByteUnpacker bu)
		{
            _arrMain = bu.UnpackBytes(ClrTransaction.c_nMainSize);
		}

		/// <summary>
		/// Unpack the data that was sent from another computer
		/// </summary>
		public override void UnpackAuxData(ByteUnpacker bu, int nAuxSize)
		{
            // A size of zero or less yields null rather than an empty array.
            if(nAuxSize > 0)
            {
                _arrAux = bu.UnpackBytes(nAuxSize);
            }else
                _arrAux = null;
		}
	}
}

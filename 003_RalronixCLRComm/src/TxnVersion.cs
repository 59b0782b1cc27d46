/*
 * Carries a version as major, minor and revision numbers plus a beta or release flag in the main
 * data. Clone makes a copy by packing this instance into a buffer and unpacking it into a new one,
 * so it copies just the fields PackMainData writes.
 */
using System;

using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
	public class TxnVersion : Txn, ICloneable
	{
		/// <summary>
		/// Three 4-byte unsigned ints plus the enum as an int: 12 + 4 = 16 bytes, the buffer size
		/// Clone allocates.
		/// </summary>
		private const int c_nBinarySize = sizeof(uint) * 3 + sizeof(int);
        /// <summary>
        /// Beta is 0 and Release is 1 on the wire, so reordering these members changes what the
        /// other side reads.
        /// </summary>
        public enum VersionType { Beta, Release }

        private uint  _nMajorVer;
        private uint  _nMinorVer;
        private uint  _nRev;
        private VersionType _type = VersionType.Release;

        public uint MajorVersion
        {
            [System.Diagnostics.DebuggerStepThroughAttribute()]
            get { return _nMajorVer; }
            [System.Diagnostics.DebuggerStepThroughAttribute()]
            set { _nMajorVer = value; }
        }

        public uint MinorVersion
        {
            [System.Diagnostics.DebuggerStepThroughAttribute()]
            get { return _nMinorVer; }
            [System.Diagnostics.DebuggerStepThroughAttribute()]
            set { _nMinorVer = value; }
        }

        public uint Revision
        {
            [System.Diagnostics.DebuggerStepThroughAttribute()]
            get { return _nRev; }
            [System.Diagnostics.DebuggerStepThroughAttribute()]
            set { _nRev = value; }
        }
        public VersionType VerType
        {
            [System.Diagnostics.DebuggerStepThroughAttribute()]
            get { return _type; }
            [System.Diagnostics.DebuggerStepThroughAttribute()]
            set { _type = value; }
        }

		public override void  PackMainData(BytePacker bp)
		{
            bp.PackUInt(MajorVersion);
            bp.PackUInt(MinorVersion);
            bp.PackUInt(Revision);
            bp.PackEnum((int) VerType);
		}

		public override void  UnpackMainData(ByteUnpacker bu)
		{
            MajorVersion = bu.UnpackUInt();
            MinorVersion = bu.UnpackUInt();
            Revision = bu.UnpackUInt();
            VerType = (VersionType) bu.UnpackEnum();
        }

         public object Clone()
         {
            BytePacker bp = new BytePacker(c_nBinarySize);
            PackMainData(bp);
            TxnVersion txRet = new TxnVersion();
            ByteUnpacker bu = new ByteUnpacker(bp.Bytes());
            // The new instance reads the same 16 bytes back in the order they were packed.
            txRet.UnpackMainData(bu);
            return(txRet);
         }
	}
}

using System;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm {
    public class TxnClrLinearization : Txn
    {
        public float CurDeviation = 0;
        public int CurIteration = 0;
        public int CurInTol = 0;
        public string Status = ""; 

      // Sizes needed to unpack a transaction
      private const int c_nBinarySize =
          112;      // total size needed to serialize this transaction

      private const int MAX_STRING_LEN = 100;
      #region Binary packing/unpacking

      /// <summary>
      /// The field order must match UnpackMainData and the instrument's layout.
      /// </summary>
      public override void PackMainData ( BytePacker bp )
        {
            bp.PackFloat ( CurDeviation );
            bp.PackInt ( CurIteration );
            bp.PackInt ( CurInTol );
            bp.PackString ( Status, MAX_STRING_LEN );
        }

        public override void UnpackMainData ( ByteUnpacker bu )
        {
            CurDeviation = bu.UnpackFloat ();
            CurIteration = bu.UnpackInt ();
            CurInTol = bu.UnpackInt ();
            Status = bu.UnpackString ( MAX_STRING_LEN );
        }
        #endregion

    } // End class TxnClrLinearization

    /// <summary>
    /// Available is 0, so it cannot be tested with HasFlag or a bit mask; compare for equality
    /// instead.
    /// </summary>
    [Flags]
    public enum HostType {
        Available = 0x0000,
        Unavailable = 0x0001, //Does not respond
        Emulator = 0x0002,
        Clr100 = 0x0004,
        Clr200 = 0x0008,
        Clr250 = 0x0010,
        Clr300 = 0x0020,
        Proxy = 0x0200,
        Undefined = 0x0400,
        Initializing = 0x0800,  //Initializing is used id CLR is initializing retriving EEPROM etc.
        WarmingUp = 0x1000,     //WarmingUp is invoked when there is a down temp cycle after initialization
    }
} 

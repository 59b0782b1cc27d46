using System;

using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
    /// <summary>
    /// This is a type of laser intensity
    /// the laser intensity is set as % intensity (0 to 100).
    /// </summary>
    /// 
    public class TxnLaserIntensity : Txn
    {
	    private const int c_nBinarySize = sizeof(int);
	    private int _nIntensity = 100;
            /// <summary>
            /// Default Constructor
            /// </summary>
        public TxnLaserIntensity()
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="nIntensity">Laser Intensity % setting</param>
        public TxnLaserIntensity(int nIntensity)
        {
            Intensity = nIntensity;
        }

        /// <summary>
        /// Laser Intensity
        /// </summary>
        /// <value>0 to 100</value>
        /// If supplied value is < 0 then set to 0; if supplied value is > 100, set to 100
        public int Intensity
        {
            get {	return _nIntensity;	}
            set {
                // Values are clamped to 0..100, for example 150 becomes 100 and -5 becomes 0, and
                // this applies to unpacked values too.
                _nIntensity	= Math.Max(0, Math.Min(100,value));
                    
            }
        }


        public override void PackMainData(BytePacker bp)
        {
             bp.PackInt(Intensity);
        }

        public override void UnpackMainData(ByteUnpacker bu)
        {
           Intensity = bu.UnpackInt();
        }
    }

}

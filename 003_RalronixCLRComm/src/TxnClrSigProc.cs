/*
 * Carries signal-processing settings as public fields and serializes them in one fixed order:
 * three doubles, then twenty-two values for the enums, unsigned counts and BOOL flags. Unpack
 * reads in exactly the pack order, so adding, removing or reordering a field must be done in both
 * methods at once.
 */
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
    public class TxnClrSigProc:Txn
    {
        public double Sig1MixingFreq; // Mixing frequency 1 in MHz
        public double RefMixingFreq;  // Mixing frequency 2 in MHz
        public double Sig2MixingFreq; // Mixing frequency 3 in MHz
        public SignalSource Sig1Source; // OPM or IFC
        public SignalSource RefSource; // Reference "
        public SignalSource Sig2Source; // Signal 2 "
        public uint Stacking;
        public uint Decimation;
        public bool CalculateVLO;
        public bool DoAlternateLO;
        public bool CalculateAltVLO;
        public SignalType PrimarySignal;
        public SignalType PrimaryRef;
        public SignalType AltSignal;
        public SignalType AltRef;
        public uint FFTSize;
        public WindowType WindowType;
        public uint Averaging;
        public Interpolation Interpolation;
        public bool Doppler;
        public bool Set;
        public uint Debug;
        public uint OpParms;
        public bool SwitchEnabled;
        public bool FarLosActive;

        #region Binary packing/unpacking
        // Sizes needed to unpack a transaction
        private const int c_nBinarySize =
            (3 * 8) + (22 * 4)  // total size needed to serialize this transaction
            ;

        /// <summary>
        /// Worked size: 3 doubles at 8 bytes give 24, and 22 values at 4 bytes give 88, so
        /// c_nBinarySize is 112.
        /// </summary>
        public override void PackMainData(BytePacker bp)
        {
            bp.PackDouble(Sig1MixingFreq);
            bp.PackDouble(RefMixingFreq);
            bp.PackDouble(Sig2MixingFreq);
            // Enums go out as ints through PackEnum, and casting an int back to an enum never
            // throws, so an unknown value from the CLR still unpacks.
            bp.PackEnum((int)Sig1Source);
            bp.PackEnum((int)RefSource);
            bp.PackEnum((int)Sig2Source);
            bp.PackUInt(Stacking);
            bp.PackUInt(Decimation);
            // These flags use PackBOOL rather than PackBool, and the unpack side must use the
            // matching helper or later fields shift.
            bp.PackBOOL(CalculateVLO);
            bp.PackBOOL(DoAlternateLO);
            bp.PackBOOL(CalculateAltVLO);
            bp.PackEnum((int)PrimarySignal);
            bp.PackEnum((int)PrimaryRef);
            bp.PackEnum((int)AltSignal);
            bp.PackEnum((int)AltRef);
            // FFTSize, Averaging, Debug and OpParms are sent as unsigned ints with no range check
            // here, so any uint value goes out as is.
            bp.PackUInt(FFTSize);
            bp.PackEnum((int)WindowType);
            bp.PackUInt(Averaging);
            bp.PackEnum((int)Interpolation);
            bp.PackBOOL(Doppler);
            bp.PackBOOL(Set);
            bp.PackUInt(Debug);
            bp.PackUInt(OpParms);
            bp.PackBOOL(SwitchEnabled);
            bp.PackBOOL(FarLosActive);
        }

        // unpack transaction from clr
        public override void UnpackMainData(ByteUnpacker bu)
        {
            // Reads mirror the pack sequence field for field; one mismatch would misplace every
            // value after it.
            Sig1MixingFreq = bu.UnpackDouble();
            RefMixingFreq = bu.UnpackDouble();
            Sig2MixingFreq = bu.UnpackDouble();
            Sig1Source = (SignalSource)(bu.UnpackEnum());
            RefSource = (SignalSource)(bu.UnpackEnum());
            Sig2Source = (SignalSource)(bu.UnpackEnum());
            Stacking  = bu.UnpackUInt();
            Decimation  = bu.UnpackUInt();
            CalculateVLO = bu.UnpackBOOL();
            DoAlternateLO = bu.UnpackBOOL();
            CalculateAltVLO = bu.UnpackBOOL();
            PrimarySignal = (SignalType)(bu.UnpackEnum());
            PrimaryRef = (SignalType)(bu.UnpackEnum());
            AltSignal = (SignalType)(bu.UnpackEnum());
            AltRef = (SignalType)(bu.UnpackEnum());
            FFTSize = bu.UnpackUInt();
            WindowType = (WindowType)(bu.UnpackEnum());
            Averaging = bu.UnpackUInt();
            Interpolation = (Interpolation)(bu.UnpackEnum());
            Doppler = bu.UnpackBOOL();
            Set = bu.UnpackBOOL();
            Debug = bu.UnpackUInt();
            OpParms = bu.UnpackUInt();
            SwitchEnabled = bu.UnpackBOOL();
            FarLosActive = bu.UnpackBOOL();
        }
        #endregion
    }

}

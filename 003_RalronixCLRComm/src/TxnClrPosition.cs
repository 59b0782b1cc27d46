using System;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
    // Transaction to position the CLR
    public class TxnClrPosition: Txn
    {
        /// <summary>
        /// The constructor resets every field through Init, so a reused instance can be cleared the
        /// same way.
        /// </summary>
        public TxnClrPosition()
        {
            Init();
        }

        public void Init()
        {
            _rRange = _rAz = _rEl = 0;
            _rSpeed = _rTol = 0;
            _bWrap = _bQuiet = _bInhibitLens = false;
            _compensation = Compensation.None;
        }

        private double _rRange = 0; // Range in clr units
        private double _rAz = 0;    // Azimuth in radians
        private double _rEl = 0;    // Elevation in radians
        private double _rSpeed = 0; // Speed in radians per second
        private double _rTol = 0;   // Time tolerance in seconds
        private bool _bWrap = false; // if true use wrapping when travlling between azimuths
        private bool _bQuiet = false; // if true stop all acoustic output at end of move.
        private Compensation _compensation = 0; // compensation flags defined byte

        // Report if lens compensation was inhibited and motion of lens not done.
        bool _bInhibitLens = false;
        /// <summary>
        /// Init does not reset IsHomed.
        /// </summary>
        bool _bIsHomed = false;

        #region Binary packing/unpacking
        // Sizes needed to unpack a transaction
        private const int c_nBinarySize =
            64  // total size needed to serialize this transaction
            ;
        /// <summary>
        /// The two-angle overload sets range to 0 and leaves speed and tolerance alone.
        /// </summary>
        public void Set(double rA, double rE)
        {
            _rRange = 0;
            _rAz = rA;
            _rEl = rE;
        }
        public void Set(double rR, double rA, double rE)
        {
            _rRange = rR;
            _rAz = rA;
            _rEl = rE;
        }
        public void SetTol(double rAngTol, double rTimeTol)
        {
            // Packs both tolerances into one double: time*1e8 plus floor(angle*1e8)*1e8. For
            // example, angle 2e-8 and time 3e-8 give 2e8 + 3.
            _rTol = rTimeTol * 1e8 + Math.Floor(rAngTol * 1e8) * 1e8;
        }
        public double Range
        {
            get { return _rRange; }
            set { _rRange = value; }
        }
        public double Az
        {
            get { return _rAz; }
            set { _rAz = value; }
        }
        public double El
        {
            get { return _rEl; }
            set { _rEl = value; }
        }
        public double Speed
        {
            get { return _rSpeed; }
            set { _rSpeed = value; }
        }
        public double Tol
        {
            get { return _rTol; }
            set { _rTol = value; }
        }
        public bool Wrap
        {
            get { return _bWrap; }
            set { _bWrap = value; }
        }
        public bool Quiet
        {
            get { return _bQuiet; }
            set { _bQuiet = value; }
        }
        public Compensation Compensation
        {
            get { return _compensation; }
            set { _compensation = value; }
        }
        public bool InhibitLens
        {
            get { return _bInhibitLens; }
            set { _bInhibitLens = value; }
        }
        public bool IsHomed
        {
            get {return _bIsHomed; }
            set {_bIsHomed = value; }
        }

        /// <summary>
        /// The field order must match UnpackMainData; IsHomed uses PackBool while the other flags
        /// use PackBOOL, so their wire encodings can differ.
        /// </summary>
        public override void PackMainData(BytePacker bp)
        {
            bp.PackDouble(Range);
            bp.PackDouble(Az);
            bp.PackDouble(El);
            bp.PackDouble(Speed);
            bp.PackDouble(Tol);
            bp.PackBOOL(Wrap);
            bp.PackBOOL(Quiet);
            bp.PackEnum((int)Compensation);
            bp.PackBOOL(InhibitLens);
            bp.PackBool(IsHomed);
        }

        // unpack transaction from clr
        public override void UnpackMainData(ByteUnpacker bu)
        {
            Range = bu.UnpackDouble();
            Az = bu.UnpackDouble();
            El = bu.UnpackDouble();
            Speed = bu.UnpackDouble();
            Tol = bu.UnpackDouble();
            Wrap = bu.UnpackBOOL();
            Quiet = bu.UnpackBOOL();
            Compensation = (Compensation)(bu.UnpackEnum());
            InhibitLens = bu.UnpackBOOL();
            IsHomed = bu.UnpackBool();
        }
        #endregion
    }
}

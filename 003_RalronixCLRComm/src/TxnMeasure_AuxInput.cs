/*
 * Defines interchangeable input-parameter blocks for measurements: the abstract base fixes the
 * Init, ByteSize, Pack and Unpack contract, and each subclass writes its own fixed-size field set.
 * Because Unpack takes no size, a reader must already know which subclass the bytes belong to.
 */
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
    /// <summary>
    /// Implementations must keep ByteSize equal to the bytes Pack writes and have Unpack read them
    /// in the same order.
    /// </summary>
    public abstract class MeasureInputParms
    {
        public abstract void Init();
        public abstract int ByteSize { get; }
        public abstract void Pack(BytePacker bp);
        public abstract void Unpack(ByteUnpacker bu);
    }

    public class MeasureInputParmsUser : MeasureInputParms
    {
        public double Tolerance;
        public double SearchRadius;
        public int Stacking;
        public int MaxIter;

        public MeasureInputParmsUser()
        {
            Init();
        }

        public override void Init()
        {
            Tolerance = 0;
            SearchRadius = 0;
            Stacking = 0;
            MaxIter = 0;
        }

        public override int ByteSize
        {
            // Two 8-byte doubles and two 4-byte ints: 16 + 8 = 24 bytes.
            get { return 2 * sizeof(int) + 2 * sizeof(double); }
        }

        public override void Pack(BytePacker bp)
        {
            // Doubles go first, then the ints, and Unpack follows the same order.
            bp.PackDouble(Tolerance);
            bp.PackDouble(SearchRadius);
            bp.PackInt(Stacking);
            bp.PackInt(MaxIter);
        }

        public override void Unpack(ByteUnpacker bu)
        {
            Tolerance = bu.UnpackDouble();
            SearchRadius = bu.UnpackDouble();
            Stacking = bu.UnpackInt();
            MaxIter = bu.UnpackInt();
        }
    }

    /// <summary>
    /// Tape parameters mix six floats and two ints, all 4 bytes wide.
    /// </summary>
    public class MeasureInputParmsTape : MeasureInputParms
    {
        public float Tolerance;
        public int Stacking;
        public float TapeWidth;

        public float TapeThickness;
        public float MaxSpacing;
        public float MinSpacing;
        public float MaxChordHeight;

        public int NumBsplinePoint;

        public MeasureInputParmsTape()
        {
            Init();
        }

        public override void Init()
        {
            Tolerance = 0.0f;
            Stacking = 0;
            TapeWidth = 0.0f;
            TapeThickness = 0.0f;
            MaxSpacing = 0.0f;
            MinSpacing = 0.0f;
            MaxChordHeight = 0.0f;

            NumBsplinePoint = 0;
        }

        public override int ByteSize
        {
            // Eight 4-byte fields, counted as ints since floats are the same width: 8 × 4 = 32
            // bytes.
            get { return 8 * sizeof(int); }
        }

        public override void Pack(BytePacker bp)
        {
            bp.PackFloat(Tolerance);
            bp.PackInt(Stacking);
            bp.PackFloat(TapeWidth);

            bp.PackFloat(TapeThickness);
            bp.PackFloat(MaxSpacing);
            bp.PackFloat(MinSpacing);
            bp.PackFloat(MaxChordHeight);

            bp.PackInt(NumBsplinePoint);
        }

        /// <summary>
        /// Reads back in Pack's order: tolerance, stacking, width, thickness, max and min spacing,
        /// chord height, spline point count.
        /// </summary>
        public override void Unpack(ByteUnpacker bu)
        {
            Tolerance = bu.UnpackFloat();
            Stacking = bu.UnpackInt();
            TapeWidth = bu.UnpackFloat();

            TapeThickness = bu.UnpackFloat();
            MaxSpacing = bu.UnpackFloat();
            MinSpacing = bu.UnpackFloat();
            MaxChordHeight = bu.UnpackFloat();

            NumBsplinePoint = bu.UnpackInt();
        }
    }
}

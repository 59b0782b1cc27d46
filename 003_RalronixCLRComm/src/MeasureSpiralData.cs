/*
 * Holds spiral measurement settings as five floats and a scan flag, written and read in one fixed
 * order so that Pack and Unpack stay byte-compatible.
 */
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
    /// <summary>
    /// Data for MeasureSummary when target type = MetrologyTarget
    /// </summary>
    public class MeasureSpiralData : MeasureAuxData
    {
        public float LineSpacing;
        public float PointSpacing;
        public float RadialOffset;
        public float StartAngle;
        public float TermRadius;
        public bool IsScan;

        public MeasureSpiralData()
        {
            Init();
        }

        public override void Init()
        {
            LineSpacing = 
            PointSpacing = 
            RadialOffset = 
            StartAngle =
            TermRadius = 0.0f;
            IsScan = true; // scan is cheaper & more accurate in capture of floor and bed raceway
        }

        public override int ByteSize
        {
            // Five 4-byte floats plus the flag counted as an int-sized field: 20 + 4 = 24 bytes.
            get { return 5 * sizeof(float) + sizeof(int); }
        }

        public override void Pack(BytePacker bp)
        {
            bp.PackFloat(LineSpacing);
            bp.PackFloat(PointSpacing);
            bp.PackFloat(RadialOffset);
            bp.PackFloat(StartAngle);
            bp.PackFloat(TermRadius);
            // The flag goes out through PackBOOL, and ByteSize counts it as an int-sized field.
            bp.PackBOOL(IsScan);
        }

        /// <summary>
        /// nSize is not consulted; exactly the fields written by Pack are read back, in the same
        /// order.
        /// </summary>
        public override void Unpack(ByteUnpacker bu, int nSize)
        {
            LineSpacing = bu.UnpackFloat();
            PointSpacing = bu.UnpackFloat();
            RadialOffset = bu.UnpackFloat();
            StartAngle = bu.UnpackFloat();
            TermRadius = bu.UnpackFloat();
            IsScan = bu.UnpackBOOL();
        }
    }
}

/*
 * Two measurement input parameter sets that serialize themselves to fixed-size binary blocks
 * through BytePacker and ByteUnpacker. Each Pack writes its fields in the same order that its
 * Unpack reads them, and ByteSize must equal the bytes written. Adding or reordering a field
 * therefore means changing Pack, Unpack and the size constant together.
 */
namespace Ralronix.CLR.Comm
{
    // MeasureInputParmsPatternMetrology
    public class MeasureInputParmsPatternMetrology : MeasureInputParms
    {
        public int      Stacking;
        public int      PointsPerSegment;
        public double   ShortSegmentLength;

        public MeasureInputParmsPatternMetrology() {Init();}

		/// <summary>
		/// Alias for ShortSegmentLength; both names read and write the same field.
		/// </summary>
		public double BoxDimension  
		{ 
			get { return ShortSegmentLength; }
			set { ShortSegmentLength = value; }
		}

        public override void Init() 
        {
            Stacking           = 0;  
            PointsPerSegment   = 0;
            ShortSegmentLength = 0;  
        }

        public override int ByteSize { get { return c_nBinarySize; } }
        /// <summary>
        /// Two 4-byte ints plus one 8-byte double give 16 bytes.
        /// </summary>
        private const int c_nBinarySize = 4 * 2 + 8;

        public override void Pack(Core.BytePacker bp) 
        {
            bp.PackInt(Stacking); 
            bp.PackInt(PointsPerSegment); 
            bp.PackDouble(ShortSegmentLength);
        }
            
        public override void Unpack(Core.ByteUnpacker bu) 
        {
            Stacking           = bu.UnpackInt();  
            PointsPerSegment   = bu.UnpackInt();  
            ShortSegmentLength = bu.UnpackDouble();    
        }
    }

    // MeasureInputParmsScanlines
    public class MeasureInputParmsScanlines : MeasureInputParms
    {
        public int NumLines;      	// number of lines
        public int TgtType; 		// target type
        public int Stacking;  		// number of redundant stacks
        public int NumPoints;  		// number of points per line
        
        public MeasureInputParmsScanlines() {Init();}

        public override void Init() 
        {
            NumLines  = 0;
            TgtType   = 0;  
            Stacking  = 0;
            NumPoints = 0;
        }

        public override int ByteSize { get { return c_nBinarySize; } }
        /// <summary>
        /// Four 4-byte ints give 16 bytes.
        /// </summary>
        private const int c_nBinarySize = 4 * 4;

        public override void Pack(Core.BytePacker bp) 
        {
            bp.PackInt(NumLines); 
            bp.PackInt(TgtType); 
            bp.PackInt(Stacking);    
            bp.PackInt(NumPoints);
        }
            
        public override void Unpack(Core.ByteUnpacker bu) 
        {
            NumLines  = bu.UnpackInt();  
            TgtType   = bu.UnpackInt();  
            Stacking  = bu.UnpackInt();  
            NumPoints = bu.UnpackInt();  
        }
    }
}

/*
 * Describes a chart carried in a transaction. Main data holds fixed-width titles, the Y range, an
 * autoscale flag and the chart type; aux data holds float arrays whose layout depends on the chart
 * type. The aux reader switches on the ChartType already read from main data. AuxDataSize and
 * PackAuxData must agree so that the announced aux size matches the bytes written.
 */
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
	public class TxnClrChart : Txn
	{
		/// <summary>
		/// Three 32-byte strings, two 8-byte doubles and two 4-byte fields total 120 bytes.
		/// </summary>
		private const int c_nBinarySize = 32 + 32 + 32 + 8 + 8 + 4 + 4;

		public TxnClrChart() {}

		private string _strTitle  = ""; 
		private string _strXLabel = "";    
		private string _strYLabel = "";    
		private double _rYMin     = 0.0;   
		private double _rYMax     = 0.0;   
		private bool   _bAutoScale= false; 
		private CLR.Core.ChartType _typeChart; 
		private float[] _arrX = null;       
		private float[] _arrY = null;       

		public string Title  
		{ 
			get { return _strTitle; }
			set { _strTitle = value; }
		}
		public string XLabel 
		{ 
			get { return _strXLabel; }
			set { _strXLabel = value; }
		}
		public string YLabel 
		{ 
			get { return _strYLabel; }
			set { _strYLabel = value; }
		}
		public double YMin 
		{ 
			get { return _rYMin; }
			set { _rYMin = value; }
		}
		public double YMax 
		{ 
			get { return _rYMax; }
			set { _rYMax = value; }
		}
		public bool AutoScale 
		{ 
			get { return _bAutoScale; }
			set { _bAutoScale = value; }
		}
		public ChartType ChartType 
		{ 
			get { return _typeChart; }
			set { _typeChart = value; }
		}
		public float[] X 
		{ 
			get { return _arrX; }
			set { _arrX = value; }
		}
		public float[] Y 
		{ 
			get { return _arrY; }
			set { _arrY = value; }
		}

		public override void PackMainData(BytePacker bp)
		{
			bp.PackString(Title, 32);
			bp.PackString(XLabel, 32);
			bp.PackString(YLabel, 32);
			bp.PackDouble(YMin);
			bp.PackDouble(YMax);
			bp.PackBOOL(AutoScale);
			bp.PackEnum((int)ChartType);
		}

		public override void UnpackMainData(ByteUnpacker bu)
		{
			Title   = bu.UnpackString(32);
			XLabel  = bu.UnpackString(32);
			YLabel  = bu.UnpackString(32);
			YMin    = bu.UnpackDouble();
			YMax    = bu.UnpackDouble();
			AutoScale = bu.UnpackBOOL();
			ChartType = (ChartType)bu.UnpackEnum();
		}

		// overridden data packers/unpackers
		public override int AuxDataSize 
		{ 
			get 
			{
                // Four bytes per float. Example: XY with 10 points in each array gives (10 + 10) *
                // 4 = 80; chart types not listed give 0.
                switch (ChartType)
                {
                    case ChartType.XY:
                    case ChartType.YOutOfRange:
                        return (X.Length + Y.Length) * 4;
                    case ChartType.X:
                        return (X.Length) * 4;
                    case ChartType.Y:
                        return (Y.Length) * 4;
                }
                return 0;
			}
		}

		public override void PackAuxData(BytePacker bp)
		{
			switch (ChartType)
			{
				case ChartType.XY:
                {
                    // XY packs interleaved pairs (X0, Y0, X1, Y1, ...) and iterates over X, so Y
                    // must be at least as long as X.
                    for (int i = 0; i < X.Length; i++)
                    {
                        bp.PackFloat(X[i]);
                        bp.PackFloat(Y[i]);
                    }
                }
                break;
				case ChartType.YOutOfRange:
				{
					// YOutOfRange writes all X values, then all Y values, as two separate blocks.
					for (int i = 0; i < X.Length; i++)
						bp.PackFloat(X[i]);
					for (int i = 0; i < Y.Length; i++)
						bp.PackFloat(Y[i]);
				}
				break;
				case ChartType.X:
				{
					for (int i = 0; i < X.Length; i++)
						bp.PackFloat(X[i]);
				}
				break;
				case ChartType.Y:
				{
					for (int i = 0; i < Y.Length; i++)
						bp.PackFloat(Y[i]);
				}
				break;
			}
		}

		public override void UnpackAuxData(ByteUnpacker bu, int nAuxSize)
		{
            switch (ChartType)
            {
				case ChartType.XY:
                {
                    // The aux size is split evenly between X and Y. Example: 80 bytes gives 80 / 4
                    // / 2 = 10 points, read back as interleaved pairs.
                    int nCount = nAuxSize / 4 / 2;
                    X = new float[nCount];
                    Y = new float[nCount];
                    for (int i = 0; i < nCount; i++)
                    {
                        X[i] = bu.UnpackFloat();
                        Y[i] = bu.UnpackFloat();
                    }
                }
                break;
				case ChartType.YOutOfRange:
				{
					// Same even split as XY, but read as a full X block followed by a full Y
					// block, matching PackAuxData.
					int nCount = nAuxSize / 4 / 2;
					X = new float[nCount];
					Y = new float[nCount];
					for (int i = 0; i < X.Length; i++)
						X[i] = bu.UnpackFloat();
					for (int i = 0; i < Y.Length; i++)
						Y[i] = bu.UnpackFloat();
				}
				break;
				case ChartType.X:
				{
					// Only one array here, so every 4 bytes is one value; for example, 40 bytes
					// yields 10 floats.
					int nCount = nAuxSize / 4;
					X = new float[nCount];
                    for (int i = 0; i < X.Length; i++)
                        X[i] = bu.UnpackFloat();
				}
				break;
				case ChartType.Y:
				{
					int nCount = nAuxSize / 4;
					Y = new float[nCount];
					for (int i = 0; i < Y.Length; i++)
						Y[i] = bu.UnpackFloat();
				}
				break;
            }
		}
	}
}

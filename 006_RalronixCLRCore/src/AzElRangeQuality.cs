using ArcSecond.Gemini.MathLibCS;
using System;

namespace Ralronix.CLR.Core
{
	/// <summary>
	/// AzElRangeQuality class.
	/// </summary>
	public class AzElRangeQuality : AzElRange
	{
		public AzElRangeQuality()
		{
		}
		/// <summary>
		/// Constructor for AzElRange with quality.
		/// </summary>
		/// <param name="aer">AzElRange object from which AzElRange part will be copied.</param>
		/// <param name="qual">Quality information about measurement.</param>
		public AzElRangeQuality(AzElRange aer, double qual)
		{
			this.Range = aer.Range;
			this.Az = aer.Az;
			this.El = aer.El;
			this.Quality = qual;
		}

		/// <summary>
		/// Construnctor for AzElRangeQuality object.
		/// </summary>
		/// <param name="range">> Range.</param>
		/// <param name="az">Azimuth.</param>
		/// <param name="el">Elevation.</param>
		/// <param name="qual">Quality.</param>
		public AzElRangeQuality(double range, double az, double el, double qual)
		{
			this.Range = range;
			this.Az = az;
			this.El = el;
			this.Quality = qual;
		}

		/// <summary>
		/// Quality of the AzElRange object.
		/// </summary>
		public double Quality
		{
			set { _quality = value; }
			get { return _quality; }
		}

		private double _quality;

		public override string ToString()
		{
			// The R format keeps full double precision, so parsing the text back yields the same
			// values; fields are comma separated in Range, Az, El, Quality order.
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:R},{1:R},{2:R},{3:R}",Range,Az,El,Quality);
		}

		/// <summary>
		/// Four doubles of 8 bytes each, matching the four values written by Pack.
		/// </summary>
		public const int c_nBinarySize = 32;
		/// <summary>
		/// Field order here must match Unpack exactly, since the stream carries no field tags.
		/// </summary>
		public void Pack( BytePacker bp )
		{
			bp.PackDouble( Range );
			bp.PackDouble( Az );
			bp.PackDouble( El );
			bp.PackDouble(Quality );
		}

		/// <summary>
		/// Reads the four doubles in the order Pack wrote them; reading in any other order swaps
		/// values silently.
		/// </summary>
		public void Unpack( ByteUnpacker bu )
		{
			Range = bu.UnpackDouble();
			Az = bu.UnpackDouble();
			El = bu.UnpackDouble();
			Quality = bu.UnpackDouble();
		}


	}
}

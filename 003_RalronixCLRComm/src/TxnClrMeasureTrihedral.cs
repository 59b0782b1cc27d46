/*
 * Reinterprets the base measurement for a trihedral target: the first point becomes range, azimuth
 * and elevation, and the second point's three values become rotation angles Alpha, Beta and Gamma.
 * The raw properties are hidden from property browsing, while packing and the 96-byte layout are
 * inherited unchanged.
 */
using System;
using System.ComponentModel;

using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
	/// <summary> Measurement </summary>
	public class TxnClrMeasureTrihedral : TxnClrMeasure
	{
		public TxnClrMeasureTrihedral()
		{}

		// returns az/el/range as offsets from the gage center
		[Browsable(false)]
		public override double Range1 { get { return(base.Range1); } 
			set { base.Range1 = value; } 
		}
		[Browsable(false)]
		public override double Az1 { get { return(base.Az1); } 
			set { base.Az1 = value; } 
		}
		[Browsable(false)]
		public override double El1 { get { return(base.El1); } 
			set { base.El1 = value; } 
		}

		// other points are angles of rotations
		[Browsable(false)]
		public override double Range2 { get { return(base.Range2); } 
			set { base.Range2 = value; } }
		[Browsable(false)]
		public override double Az2 { get { return(base.Az2); } 
			set { base.Az2 = value; } 
		}
		[Browsable(false)]
		public override double El2 { get { return(base.El2); } 
			set { base.El2 = value; } 
		}

		/// <summary>
		/// Each alias forwards through the virtual property, so it reads and writes the same field
		/// the base class packs.
		/// </summary>
		public double Range { get { return(Range1); } set { Range1 = value;} }
		public double Az { get { return(Az1); } set { Az1 = value;} }
		public double El { get { return(El1); } set { El1 = value;} }
		public double Alpha { get { return(Range2); } set { Range2 = value;} }
		public double Beta { get { return(Az2); } set { Az2 = value;} }
		public double Gamma { get { return(El2); } set { El2 = value;} }
	}
}

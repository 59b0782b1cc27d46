// Stand-in for the Obratec framework's Obratec.Coordinates namespace: 2D and 3D coordinates with real maths,
// and the property-grid converter for 3D coordinates.
namespace Obratec.Coordinates
{
	using System;
	using System.ComponentModel;
	using System.Globalization;

	/// <summary>A read-only 2D coordinate.</summary>
	public interface ICoord2D
	{
		double X { get; }
		double Y { get; }
		double Magnitude { get; }
	}

	/// <summary>A read-only 3D coordinate.</summary>
	public interface ICoord3D
	{
		double X { get; }
		double Y { get; }
		double Z { get; }
	}

	/// <summary>A list of 2D items drawn by a laser.</summary>
	public interface IDisplayList2D
	{
	}

	/// <summary>A 2D coordinate.</summary>
	[Serializable]
	public class Coord2D : ICoord2D
	{
		private double _x;
		private double _y;

		public Coord2D() { }
		public Coord2D(double x, double y) { this._x = x; this._y = y; }
		public Coord2D(ICoord2D coord)
		{
			if(coord == null) throw new ArgumentNullException("coord");
			this._x = coord.X; this._y = coord.Y;
		}

		public double X { get { return this._x; } set { this._x = value; } }
		public double Y { get { return this._y; } set { this._y = value; } }
		public double Magnitude { get { return Math.Sqrt(this._x * this._x + this._y * this._y); } }

		/// <summary>Copies the values of another coordinate.</summary>
		public void SetAt(ICoord2D coord) { this._x = coord.X; this._y = coord.Y; }

		public static Coord2D operator +(Coord2D a, ICoord2D b) { return new Coord2D(a.X + b.X, a.Y + b.Y); }
		public static Coord2D operator -(Coord2D a, ICoord2D b) { return new Coord2D(a.X - b.X, a.Y - b.Y); }
		public static Coord2D operator *(Coord2D a, double s) { return new Coord2D(a.X * s, a.Y * s); }
		public static Coord2D operator /(Coord2D a, double s) { return new Coord2D(a.X / s, a.Y / s); }

		public override bool Equals(object obj)
		{
			ICoord2D other = obj as ICoord2D;
			return other != null && other.X == this._x && other.Y == this._y;
		}
		public override int GetHashCode() { return this._x.GetHashCode() ^ (this._y.GetHashCode() << 1); }
		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0}, {1}", this._x, this._y); }
	}

	/// <summary>A 3D coordinate.</summary>
	[Serializable, TypeConverter(typeof(Coord3DTypeConverter))]
	public class Coord3D : ICoord3D
	{
		private double _x;
		private double _y;
		private double _z;

		public Coord3D() { }
		public Coord3D(double x, double y, double z) { this._x = x; this._y = y; this._z = z; }
		public Coord3D(ICoord3D coord)
		{
			if(coord == null) throw new ArgumentNullException("coord");
			this._x = coord.X; this._y = coord.Y; this._z = coord.Z;
		}

		public double X { get { return this._x; } set { this._x = value; } }
		public double Y { get { return this._y; } set { this._y = value; } }
		public double Z { get { return this._z; } set { this._z = value; } }
		[Browsable(false)]
		public double Magnitude { get { return Math.Sqrt(this._x * this._x + this._y * this._y + this._z * this._z); } }

		/// <summary>Copies the values of another coordinate.</summary>
		public void SetAt(ICoord3D coord) { this._x = coord.X; this._y = coord.Y; this._z = coord.Z; }

		public static Coord3D operator +(Coord3D a, ICoord3D b) { return new Coord3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
		public static Coord3D operator -(Coord3D a, ICoord3D b) { return new Coord3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
		public static Coord3D operator *(Coord3D a, double s) { return new Coord3D(a.X * s, a.Y * s, a.Z * s); }
		public static Coord3D operator /(Coord3D a, double s) { return new Coord3D(a.X / s, a.Y / s, a.Z / s); }

		/// <summary>Value equality: same X, Y and Z.</summary>
		public static bool operator ==(Coord3D a, Coord3D b)
		{
			if(ReferenceEquals(a, b)) return true;
			if(ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
			return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		}
		public static bool operator !=(Coord3D a, Coord3D b) { return !(a == b); }

		public override bool Equals(object obj)
		{
			ICoord3D other = obj as ICoord3D;
			return other != null && other.X == this._x && other.Y == this._y && other.Z == this._z;
		}
		public override int GetHashCode() { return this._x.GetHashCode() ^ (this._y.GetHashCode() << 1) ^ (this._z.GetHashCode() << 2); }
		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", this._x, this._y, this._z); }
	}

	/// <summary>
	/// Shows a 3D coordinate in a property grid as "x, y, z", expandable into X, Y and Z, and reads it back from
	/// that text.
	/// </summary>
	public class Coord3DTypeConverter : ExpandableObjectConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string text = value as string;
			if(text == null) return base.ConvertFrom(context, culture, value);
			if(culture == null) culture = CultureInfo.CurrentCulture;
			string separator = culture.TextInfo.ListSeparator;
			string[] parts = text.Split(new string[] { separator, ";" }, StringSplitOptions.None);
			if(parts.Length != 3) throw new FormatException("A 3D coordinate needs three values: \"" + text + "\"");
			return new Coord3D(
				double.Parse(parts[0].Trim(), NumberStyles.Float, culture),
				double.Parse(parts[1].Trim(), NumberStyles.Float, culture),
				double.Parse(parts[2].Trim(), NumberStyles.Float, culture));
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			ICoord3D coord = value as ICoord3D;
			if(destinationType == typeof(string) && coord != null)
			{
				if(culture == null) culture = CultureInfo.CurrentCulture;
				string separator = culture.TextInfo.ListSeparator + " ";
				return coord.X.ToString(culture) + separator + coord.Y.ToString(culture) + separator + coord.Z.ToString(culture);
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}

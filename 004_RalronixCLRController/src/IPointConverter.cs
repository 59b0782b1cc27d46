using ArcSecond.Gemini.MathLibCS;

namespace Ralronix.CLR.Controller
{
    /// <summary>
    /// A point given in instrument units for unit conversion of a result.
    /// </summary>
    public interface IPointConverter
    {
        AsiPoint3D ConverterPoint { get; set; }
    }

    /// <summary>
    /// Carries a vector for conversion of a result.
    /// </summary>
    public interface IVectorConverter
    {
        AsiVector3D ConverterVector { get; set; }
    }

    /// <summary>
    /// Carries a rotation for conversion of a result.
    /// </summary>
    public interface IRotationConverter
    {
        AsiRotationMatrix ConverterMatrix { get; set; }
    }
}

using ArcSecond.Gemini.MathLibCS;

namespace Ralronix.CLR.Controller
{
    // IPointConverter stands in MovePositionActionData.cs, beside MovePositionActionData.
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

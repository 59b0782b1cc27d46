/*
 * Carries a variable-length list of azimuth, elevation and range points as auxiliary measure data,
 * packed as three consecutive blocks of doubles. ByteSize tells the caller how many bytes Pack
 * will write, and Unpack works the point count back out of the byte count it is given, so all
 * three must keep the same layout.
 */
using System;

using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
    /// <summary>
    /// Data for MeasureSummary when target type = MetrologyTarget
    /// </summary>
    public class MeasureAuxUserPatternMetrologyData : MeasureAuxData
    {
        public ArcSecond.Gemini.MathLibCS.AzElRange[] Points;
        public MeasureAuxUserPatternMetrologyData()
        {
            Init();
        }

        public override void Init()
        {
            Points = null;
        }

        public override int ByteSize
        {
            get
            {
                // A null array packs nothing, so the size is zero; otherwise each point costs 24
                // bytes, e.g. 2 points give 48.
                if( Points == null )
                    return 0;
                else
                    return (3 * Points.Length * sizeof(double));
            }
        }

        public override void Pack(BytePacker bp)
        {
            if( Points != null)
            {
                // split into 3 parts so there's no need to manually align double of each data structure to word boundary
                for (int i = 0; i < Points.Length; i++)
                {
                    bp.PackDouble(Points[i].Range);
                }
                for (int i = 0; i < Points.Length; i++)
                {
                    bp.PackDouble(Points[i].Az);
                }
                for (int i = 0; i < Points.Length; i++)
                {
                    bp.PackDouble(Points[i].El);
                }
            }
        }

        public override void Unpack(ByteUnpacker bu, int nSize)
        {
            // Integer division drops any partial record: nSize 50 gives 2 points and 2 unread
            // bytes; below 24, Points keeps its previous value.
            int nLength = nSize / (3 * sizeof(double));
            if( nLength > 0)
            {
                Points = new ArcSecond.Gemini.MathLibCS.AzElRange[nLength];
                for (int i = 0; i < nLength; i++)
                {
                    Points[i] = new ArcSecond.Gemini.MathLibCS.AzElRange();
                }
                // The read order must mirror Pack: all ranges first, then all azimuths, then all
                // elevations.
                for (int i = 0; i < nLength; i++)
                {
                    Points[i].Range = bu.UnpackDouble();
                }
                for (int i = 0; i < nLength; i++)
                {
                    Points[i].Az = bu.UnpackDouble();
                }
                for (int i = 0; i < nLength; i++)
                {
                    Points[i].El = bu.UnpackDouble();
                }
            }
        }
    }

}

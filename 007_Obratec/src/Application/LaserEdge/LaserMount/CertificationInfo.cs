/*
 * Read-only record of one laser certification: the serial numbers of the laser and both galvos,
 * the certification date, tool name, user, laser parameters, temperature, and the laser's position
 * and orientation. None of the properties has a setter, so the values must already be in the
 * fields when the object is read.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

using Obratec.Application.LaserEdge.LaserMount;
using Obratec.Coordinates;
using Obratec.CoreLaser.Calibration;


namespace Obratec.Application.LaserEdge.LaserMount
{

	[Serializable]	
	public class CertificationInfo : CollectionBase
	{

		#region Member variables

		private HybridDictionary			_laserParameters;
		private double						_laserTemperature;
		private DateTime 					_certificationDate;
		private string 					_toolName;
		/// <summary>
		/// Indexed by the StandAloneLaserHead constants LASER, GALVOX and GALVOY, so the array must
		/// be long enough for all three indices.
		/// </summary>
		private string[] 					_serialNumbers;
		private string					_userName;
		/// <summary>
		/// Two slots: element 0 is the position and element 1 the orientation.
		/// </summary>
		private Coord3D[] 					_laserPosition;

		#endregion



		#region Properties
		public virtual string LaserSerial
		{
			get{ return(_serialNumbers[StandAloneLaserHead.LASER]);}
		}

		public virtual string GalvoSerialX
		{
			get{ return(_serialNumbers[StandAloneLaserHead.GALVOX]);}
		}
	
		public virtual string GalvoSerialY
		{
			get{ return(_serialNumbers[StandAloneLaserHead.GALVOY]);}
		}

		public virtual DateTime CertificationDate
		{
			get{ return(_certificationDate);}
		}

		public virtual string ToolName
		{
			get{ return(_toolName);}
		}

		public virtual string UserName
		{
			get{ return(_userName);}
		}

		public virtual IDictionary LaserParameters
		{
			get{ return(_laserParameters);}
		}

		public virtual ICoord3D LaserPosition
		{
			// GetValue returns object, so the result is cast back to ICoord3D. An array with fewer
			// than two elements makes this getter or LaserOrientation throw
			// IndexOutOfRangeException.
			get{ return((ICoord3D)_laserPosition.GetValue(0));}
		}

		public virtual ICoord3D LaserOrientation
		{
			get{ return((ICoord3D)_laserPosition.GetValue(1));}
		}

		public virtual double LaserTemperature
		{
			get{ return(_laserTemperature);}
		}
		#endregion
	}
}

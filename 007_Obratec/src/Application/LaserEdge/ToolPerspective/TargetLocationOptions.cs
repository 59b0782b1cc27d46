/*
 * Groups the parameters for locating a target with the laser: search size and step, distance,
 * fine-search switch, bracketing steps, repeats and minimum box size, scan grid size, fine-scan
 * bracket size and margin, projection mode, sensor threshold, inverse-retro switch and timeout.
 * Each property reads or writes one field with no range checks or notifications here. A
 * LaserTarget carries one of these through its LocationOptions property.
 */
using System;
using System.Drawing.Design;
using Obratec.CoreLaser.Projection.Projection2D.Controls;
using Obratec.CoreLaser.Lasers;
using Obratec.DataBinding ;



namespace Obratec.Application.LaserEdge.ToolPerspective
{
	public partial class TargetLocationOptions:BindingSource, ICloneable
	{
		#region MemberVariables

		private bool				_inverseRetro;
		private double				_searchSize;
		private double				_distance;
		private bool				_slowSearch;
		private ushort				_searchStep;

		/// <summary>
		/// The bracket and scan settings are ushort, so each is limited to 0 through 65535; a
		/// larger int must be cast explicitly and would wrap in an unchecked context.
		/// </summary>
		private ushort _bracketStep;
		private ushort _bracketRepeat;
		private ushort _bracketMinBoxSize;
		private ushort _scanGridSize;
		private ushort _fineScanBracketSize;
		private ushort _scanMargin;
		private LaserProjectionMode		_laserMode;
		private uint _sensorThreshold;
		private int _timeout;
		
		#endregion
		
		#region Public Properties
		
		public int Timeout
		{
			get{ return _timeout;}
			set
			{ 
					_timeout = value;
			}
		}
		
		public bool InverseRetro
		{
			get{ return(_inverseRetro);}
			set
			{ 
				_inverseRetro = value;
			}
		}

		public Obratec.CoreLaser.Lasers.LaserProjectionMode LaserMode
		{
			get{ return(_laserMode);}
			set
			{ 
					_laserMode = value;
			}
		}
		public uint SensorThreshold
		{
			get{ return(_sensorThreshold);}
			set
			{ 
				_sensorThreshold = value;
			}
		}	

		public double Distance
		{
			get{ return(_distance);}
			set{ _distance = value;}
		}

		public double SearchSize
		{
			get{ return(_searchSize);}
			set{ _searchSize = value;}
		}

		public ushort SearchStepSize
		{
			get{ return(_searchStep);}
			set{ _searchStep = value;}
		}

		/// <summary>
		/// FineSearch reads and writes the _slowSearch field, so the public name and the field name
		/// differ for the same flag.
		/// </summary>
		public bool FineSearch
		{
			get{ return(_slowSearch);}
			set{ _slowSearch = value;}
		}

		public ushort BracketMinBoxSize
		{
			get{ return(_bracketMinBoxSize);}
			set{ _bracketMinBoxSize = value;}
		}

		public ushort BracketRepeat
		{
			get{ return(_bracketRepeat);}
			set{ _bracketRepeat = value;}
		}

		public ushort BracketStepSize
		{
			get{ return(_bracketStep);}
			set{ _bracketStep = value;}
		}

		public ushort ScanGridSize
		{
			get{ return(_scanGridSize);}
			set{ _scanGridSize = value;}
		}

		public ushort FineScanBracketSize
		{
			get{ return(_fineScanBracketSize);}
			set{ _fineScanBracketSize = value;}
		}

		public ushort ScanMargin
		{
			get{ return(_scanMargin);}
			set{ _scanMargin = value;}
		}
		#endregion
	}
}

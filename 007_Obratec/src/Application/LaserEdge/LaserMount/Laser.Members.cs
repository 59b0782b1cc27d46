using System;
using System.ComponentModel;
using System.Xml.Serialization;

using Obratec.CoreLaser.Lasers;

namespace Obratec.Application.LaserEdge.LaserMount
{
	public partial class Laser
	{
		private bool						_drop;
		private EventHandler				_cursorDropped;

		public Laser()
		{
			_galvos = new LaserGalvo[] { new LaserGalvo(), new LaserGalvo() };
			_certificationHistory = new CertificationHistory();
			_projectedMenu = new LaserMenu();
		}

		/// <summary>
		/// Indicates that the projected cursor has been dropped since HookDroppedEvent was called.
		/// </summary>
		[Browsable(false), XmlIgnore]
		public virtual bool Drop
		{
			get{ return(_drop);}
			set{ _drop = value;}
		}

		/// <summary>
		/// Inidicates that the users has dropped the projected cursor after HookDroppedEvent.
		/// </summary>
		public event EventHandler Dropped;

		/// <summary>
		/// Projects the cursor and waits for its next drop: when it comes, Drop is set and Dropped raised once.
		/// </summary>
		public virtual void HookDroppedEvent()
		{
			if (_projectedCursor == null)
				throw new InvalidOperationException("Laser " + _name + " has no projected cursor to drop");

			if (_cursorDropped == null)
				_cursorDropped = new EventHandler(OnCursorDropped);
			_projectedCursor.Dropped -= _cursorDropped;
			_projectedCursor.Dropped += _cursorDropped;
			// set by property path, so the projector follows
			((Obratec.DataBinding.IBindingSource)_projectedCursor)["Displaying"] = true;
		}

		private void OnCursorDropped(object sender, EventArgs e)
		{
			((ILaserCursor)sender).Dropped -= _cursorDropped;
			_drop = true;

			EventHandler handler = Dropped;
			if (handler != null)
				handler(this, e);
		}
	}
}

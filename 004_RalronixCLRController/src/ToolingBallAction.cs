/*
 * Measures a tooling ball with one MeasureToolingBall command and reports a SphereActionData.
 * Execute attaches measured and stop handlers, then sends the command. A matching measured event,
 * a stop, or a negative command id ends the action, and each of these detaches both handlers
 * before firing done. SetParameters reads the label and the radius in user units.
 */
using System;
using System.ComponentModel;
using Ralronix.CLR.Core;
using Ralronix.CLR.Comm;

namespace Ralronix.CLR.Controller
{
	/// <summary>
	/// ToolingBallAction
	/// </summary>
	public class ToolingBallAction  : Action
	{
		private double	_rRadius;
		private int		_tid;
		private string _sLabel = "ToolingBall";
		private ClrController _controller;

		public ToolingBallAction ()
		{
		}

		
		[System.ComponentModel.TypeConverter(typeof(LinearConverter))]
		[Category("Parameters")]
		[Description("The known radius of the tooling ball")]
		public double Radius
		{
			get {return _rRadius;}
			set {_rRadius = value;}
		}

		[Category("Parameters")]
		[Description("The name for the results")]
		public string Label
		{
			get {return _sLabel;}
			set {_sLabel = value;}
		}

		public override void Execute (ClrController controller)
		{
			_controller = controller;

			controller.OnMeasuredToolingBall += new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredToolingBall);
			controller.OnStop += new EventHandler<ClrEventArgs>(controller_OnStop);

			_tid = controller.MeasureToolingBall (_rRadius);
			// Only a negative id counts as failure here; the measured-event handler stays attached
			// for a zero id.
			if (_tid < 0)
			{
				controller.OnMeasuredToolingBall -= controller_OnMeasuredToolingBall;
				controller.OnStop -= controller_OnStop;
				ClrError error = (ClrError) _tid;
				// The failure result has an empty point and a radius of 0.0, and the negative id
				// is cast directly to ClrError.
				SphereActionData sad = new SphereActionData(Label, new AzElRangeQuality(), 0.0, error, ClrController.ErrorLookup(error));
				this.FireEventDone(sad);
			}
		}

		void controller_OnStop(object sender, ClrEventArgs e)
		{
			if (_controller != null)
			{
				_controller.OnMeasuredToolingBall -= controller_OnMeasuredToolingBall;
				_controller.OnStop -= controller_OnStop;
			}
			_tid = 0;
			AzElRangeQuality aerq = new AzElRangeQuality();
			// A stop is always reported as CancelCommand, whatever error the stop event carries.
			SphereActionData sad = new SphereActionData (Label, aerq, 0.0, ClrError.CancelCommand, ClrController.ErrorLookup(ClrError.CancelCommand));
			this.FireEventDone(sad);
		}

		void controller_OnMeasuredToolingBall(object sender, ClrEventArgsTxn<TxnClrMeasure> e)
		{
			// The id check ignores measurements that belong to other transactions.
			if (_tid == e.TransID)
			{
				_tid = 0;
				if (_controller != null)
				{
					_controller.OnMeasuredToolingBall -= controller_OnMeasuredToolingBall;
					_controller.OnStop -= controller_OnStop;
				}
				AzElRangeQuality aq = new AzElRangeQuality();
				aq.Az = e.Txn.Az1;
				aq.El = e.Txn.El1;
				aq.Range = e.Txn.Range1;
				aq.Quality = e.Txn.Quality;
				ClrError code = e.Error.ErrorCode;
				string msg = e.Error.ErrorString;
				// Below quality 50, the error becomes BadDataQuality plus the truncated quality;
				// for quality 37.8 the code is BadDataQuality + 37.
				if (e.Txn.Quality < 50.0)
				{
					code = (ClrError) ((int)ClrError.BadDataQuality + (int)e.Txn.Quality);
					msg = ClrController.ErrorLookup(code);
				}
				SphereActionData sad = new SphereActionData (Label, aq, e.Txn.Radius, code, msg);
				this.FireEventDone(sad);
			}
		}

		public override bool  SetParameters(string [] substrs)
		{
			bool ok = false;
			// Needs at least 3 fields: 1 label, 2 radius in user linear units. Field 0 is not
			// read.
			if (substrs.Length >= 3)
			{
				ok = true;
				try
				{
					double r = System.Convert.ToDouble(substrs[2]);
					_rRadius = DisplayFormat.TheInstance.UserUnitsToLinearUnits(r);
					// The label is set only after the radius parses and converts, so a bad radius
					// leaves both unchanged.
					_sLabel = substrs[1];

				}
                catch (System.Exception)
				{
					ok = false;
				}
			}
			return ok;
		}

	}
}

namespace Ralronix.CLR.Comm
{
	// Be sure to reset all ID factories of other components
	public class TransIdFactory
	{
		int _nNext = 1;

		/// <summary>
		/// Returns the current value and then advances, so the first call after Reset gives 1.
		/// </summary>
		public int Next	{	get {	return(_nNext++);	}	}

		public void Reset()
		{
			_nNext = 1;
		}

	}
}

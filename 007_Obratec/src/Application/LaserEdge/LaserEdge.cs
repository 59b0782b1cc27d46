using System;

namespace Obratec.Application.LaserEdge
{
	/// <summary>
	/// Raised when a manual operation is cancelled.
	/// </summary>
	public delegate void ManualCancelledHandler(object sender, Type operation);

	/// <summary>
	/// The LaserEdge application, reached through vtk_Singleton&lt;LaserEdge&gt;.Access.
	/// </summary>
	public class LaserEdge
	{
		/// <summary>
		/// Raised when the user cancels a manual operation, naming the class running it.
		/// </summary>
		public event ManualCancelledHandler ManualCancelled;

		/// <summary>
		/// Cancels the manual operation run by the given class.
		/// </summary>
		/// <param name="operation">The class running the operation.</param>
		public void CancelManual(Type operation)
		{
			ManualCancelledHandler handler = this.ManualCancelled;
			if(handler != null) handler(this, operation);
		}
	}
}

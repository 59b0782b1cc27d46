namespace Ralronix.CLR.Comm
{
	/// <summary>
	/// Results of the video access calls: 0 is success, errors are negative.
	/// </summary>
	public enum ClrErrors
	{
		Success = 0,
		Comm_NotConnected = -1,
		Connecting = -2,
	}
}

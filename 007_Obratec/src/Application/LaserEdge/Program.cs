namespace Obratec.Application.LaserEdge
{
	#region Using directives

	using System;

	using Obratec.License;

	#endregion

	/// <summary>
	/// Starts LaserEdge: Obratec.exe [toolstation.xml]
	/// </summary>
	public sealed class Program
	{
		/// <summary>
		/// The license LaserEdge needs on a HASP key.
		/// </summary>
		public const short LicenseId = 1;

		private Program()
		{
		}

		/// <summary>
		/// Reads the licenses and shows the main window; a tool station file given on the command line is opened
		/// once LaserEdge is licensed.
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			System.Windows.Forms.Application.EnableVisualStyles();
			using(HaspHandler licenses = new HaspHandler())
			{
				System.Windows.Forms.Application.Run(new MainForm(licenses, args.Length > 0 ? args[0] : null));
			}
		}
	}
}

using System;
using System.Resources;

namespace Ralronix.CLR.PlugIns.ToolingBallTargetPlugIn
{
	/// <summary>
	/// Summary description for Localizer.
	/// </summary>
	internal class Localizer
	{
		// our resources
		private static ResourceManager s_resources;

		// returns a localized string indexed by the string id
		// passed in.  index's come from the string table for 
		// the resources of this project.
		public static string GetLocalStr(string strID)
		{
			if (s_resources == null)
			{
				// The manager is created on first lookup. Its base name must match the embedded
				// resource name in this assembly, or every lookup misses.
				s_resources = new ResourceManager("Ralronix.CLR.PlugIns.ExampleToolingBallTargetPlugIn.Properties.Resources", typeof(Localizer).Assembly);
			}

			string str = s_resources.GetString(strID);
			if (str != null)
			{
				// Resource text stores line breaks as a literal backslash-n, which is expanded
				// into a real newline here.
				str = str.Replace("\\n", "\n");
			}
			// A missing id returns placeholder text instead of null, so callers can format the
			// result without checking.
			return str == null ? "<Missing String Table Entry>" : str;
		}
	}
}

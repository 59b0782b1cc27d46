// Stand-in for the small service namespaces of the Obratec framework: logging, error helpers, translation,
// resource registry, exceptions, the application singleton and the length units.
namespace Obratec
{
	/// <summary>Length units of tools, targets and lasers.</summary>
	public enum Units
	{
		Feet,
		Inches,
		Yards,
		Millimeters,
		Centimeters,
		Meters
	}
}

namespace Obratec.Logging
{
	using System;
	using System.Diagnostics;

	/// <summary>A named log writing to the trace listeners.</summary>
	public class Log
	{
		private static readonly Log defaultLog = new Log("Obratec");
		private readonly string _name;

		public Log(string name) { this._name = name; }

		/// <summary>Gets the application's default log.</summary>
		public static Log GetLog() { return defaultLog; }

		/// <summary>Gets the name of the log.</summary>
		public string Name { get { return this._name; } }

		public void PrintError(string text) { this.Write("Error", text); }
		public void Info(string text) { this.Write("Info", text); }
		public void Debug(string text) { this.Write("Debug", text); }

		private void Write(string level, string text)
		{
			Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + this._name + ": " + text, level);
		}
	}
}

namespace Obratec.ErrorManager
{
	using System.Diagnostics;

	/// <summary>Helpers for error reports.</summary>
	public class ErrorManager
	{
		/// <summary>Gets the name of the calling method.</summary>
		public static string GetMethodName()
		{
			StackFrame frame = new StackFrame(1, false);
			System.Reflection.MethodBase method = frame.GetMethod();
			return method == null ? "" : method.Name;
		}
	}
}

namespace Obratec.Translation
{
	using System.Collections;

	/// <summary>Translates display texts; a text without a translation is returned as it is.</summary>
	public class Translator
	{
		private readonly Hashtable _texts = new Hashtable();

		/// <summary>Adds the translation of a text.</summary>
		public void Add(string text, string translation) { this._texts[text] = translation; }

		/// <summary>Gets the translation of a text, or the text.</summary>
		public string Translate(string text)
		{
			if(text == null) return null;
			string translation = this._texts[text] as string;
			return translation != null ? translation : text;
		}
	}
}

namespace Obratec.Resources
{
	using System;
	using System.Collections;
	using Obratec.DataBinding;

	/// <summary>A registry of shared resources (such as projectors) by full name.</summary>
	public class ResourceManager : BindingSource
	{
		private readonly Hashtable _resources = new Hashtable();
		private readonly ArrayList _names = new ArrayList();

		/// <summary>Registers a resource under its full name.</summary>
		public virtual void Register(string fullName, object resource)
		{
			lock(this._resources)
			{
				if(!this._resources.ContainsKey(fullName)) this._names.Add(fullName);
				this._resources[fullName] = resource;
			}
			this.OnChanged("Available", EventArgs.Empty);
		}

		/// <summary>Gets the resource registered under a full name, or null.</summary>
		public virtual object ResourceObject(string fullName)
		{
			if(fullName == null) return null;
			lock(this._resources) return this._resources[fullName];
		}

		/// <summary>Gets the full names of the registered resources.</summary>
		public virtual string[] Available
		{
			get { lock(this._resources) return (string[]) this._names.ToArray(typeof(string)); }
		}
	}
}

namespace Obratec.Exceptions
{
	using System;

	/// <summary>Raised when a tool target name is not in the model.</summary>
	[Serializable]
	public class ToolTargetNotFoundException : Exception
	{
		public ToolTargetNotFoundException(string message) : base(message) { }
	}
}

namespace Obratec.Application
{
	/// <summary>Gives the one shared instance of a class, made on first use.</summary>
	public class vtk_Singleton<T> where T : class, new()
	{
		private static T instance;
		private static readonly object sync = new object();

		/// <summary>Gets the shared instance.</summary>
		public static T Access
		{
			get
			{
				lock(sync)
				{
					if(instance == null) instance = new T();
					return instance;
				}
			}
		}
	}
}

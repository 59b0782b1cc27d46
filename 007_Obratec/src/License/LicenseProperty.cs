namespace Obratec.License
{
	#region Using directives

	using System;
	using System.Runtime.Remoting.Contexts;
	using System.Runtime.Remoting.Messaging;

	using Obratec.Logging;

	#endregion

	/// <summary>
	/// Context property adding a license check to calls on an object.
	/// </summary>
	public partial class LicenseProperty : IContextProperty, IContributeServerContextSink
	{
		private string name;
		/// <summary>
		/// Protected so subclasses can read it; LicenseSink keeps its own private copy of the same
		/// name.
		/// </summary>
		protected string lostLicenseNotificationPropertyName;

		/// <summary>
		/// Gets or sets the name of the property.
		/// </summary>
		public string Name { get { return this.name; } set { this.name = value; } }
	}

	/// <summary>
	/// Message sink checking the license for calls on an object.
	/// </summary>
	public partial class LicenseSink : IMessageSink
	{
		[NonSerialized]
		private Log vtkLog;
		/// <summary>
		/// NextSink returns this field, and a null next sink ends the message chain at this sink.
		/// </summary>
		private IMessageSink nextMessageSink;
		/// <summary>
		/// The object whose calls this sink passes on.
		/// </summary>
		private object ownerObject;
		private string lostLicenseNotificationPropertyName;

		/// <summary>
		/// Gets the next sink in the chain.
		/// </summary>
		public IMessageSink NextSink { get { return this.nextMessageSink; } }
	}
}

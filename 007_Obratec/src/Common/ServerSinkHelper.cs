/*
 * Resolves, through reflection, internal .NET remoting members that locate an object's server
 * sinks, and caches them in static fields for the whole process. The static constructor loads
 * ServerContextTerminatorSink and its GetObjectChain method, then ServerObjectTerminatorSink and
 * its _stackBuilderSink field. It stops with an ApplicationException at the first one it cannot
 * find, so each member it fills is non-null once the type has initialized.
 */
namespace Obratec.Common
{
	#region Using directives

	using System;
	using System.Reflection;

	#endregion

	/// <summary>
	/// Locates the remoting server sinks of an object through reflection.
	/// </summary>
	public class ServerSinkHelper
	{
		#region Fields - Private

		/// <summary>
		/// Instance members of any visibility are searched, so members that are not public are
		/// found too.
		/// </summary>
		private const BindingFlags BINDING_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		private static Type _serverContextTerminatorSinkType;
		private static MethodInfo _getObjectChainMethod;
		private static Type _serverObjectTerminatorSinkType;
		private static FieldInfo _stackBuilderSinkField;
		private static FieldInfo _serverField;
		private static FieldInfo _serverObjectField;

		#endregion

		#region Construction / Initialization

		/// <summary>
		/// Loads the remoting sink types and members.
		/// </summary>
		static ServerSinkHelper()
		{
			// If this constructor throws, the runtime marks the type as failed and rethrows every
			// later access as a TypeInitializationException wrapping this exception.
			_serverContextTerminatorSinkType = Type.GetType("System.Runtime.Remoting.Messaging.ServerContextTerminatorSink, mscorlib");
			if(_serverContextTerminatorSinkType == null)
			{
				throw new ApplicationException("Failed to load System.Runtime.Remoting.Messaging.ServerContextTerminatorSink type");
			}

			// Each member lookup needs the type loaded just before it, so these steps must stay in
			// this order.
			_getObjectChainMethod = _serverContextTerminatorSinkType.GetMethod("GetObjectChain", BINDING_FLAGS);
			if(_getObjectChainMethod == null)
			{
				throw new ApplicationException("Failed to locate ServerContextTerminatorSink.GetObjectChain method");
			}

			_serverObjectTerminatorSinkType = Type.GetType("System.Runtime.Remoting.Messaging.ServerObjectTerminatorSink, mscorlib");
			if(_serverObjectTerminatorSinkType == null)
			{
				throw new ApplicationException("Failed to load System.Runtime.Remoting.Messaging.ServerObjectTerminatorSink type");
			}

			_stackBuilderSinkField = _serverObjectTerminatorSinkType.GetField("_stackBuilderSink", BINDING_FLAGS);
			if(_stackBuilderSinkField == null)
			{
				throw new ApplicationException("Failed to locate ServerObjectTerminatorSink._stackBuilderSink field");
			}
		}

		#endregion
	}
}

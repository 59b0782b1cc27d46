namespace Obratec.License
{
	#region Using directives

	using System;
	using System.ComponentModel;
	using System.Reflection;
	using System.Runtime.Remoting.Activation;
	using System.Runtime.Remoting.Contexts;
	using System.Runtime.Remoting.Messaging;

	using Obratec.Logging;

	#endregion

	public partial class LicenseProperty
	{
		private ILicenseHandler handler;
		private short licenseId;

		/// <summary>
		/// Creates the property checking one license on every call into its context.
		/// </summary>
		/// <param name="name">Name of the context property.</param>
		/// <param name="handler">The handler providing the licenses.</param>
		/// <param name="licenseId">The license the calls need.</param>
		/// <param name="lostLicenseNotificationPropertyName">Property of the object set to true when the license is missing.</param>
		public LicenseProperty(string name, ILicenseHandler handler, short licenseId, string lostLicenseNotificationPropertyName)
		{
			this.name = name;
			this.handler = handler;
			this.licenseId = licenseId;
			this.lostLicenseNotificationPropertyName = lostLicenseNotificationPropertyName;
		}

		public bool IsNewContextOK(Context newCtx)
		{
			return true;
		}

		public void Freeze(Context newContext)
		{
		}

		/// <summary>
		/// Places a license sink in front of the context's sinks.
		/// </summary>
		public IMessageSink GetServerContextSink(IMessageSink nextSink)
		{
			return new LicenseSink(nextSink, this.handler, this.licenseId, this.lostLicenseNotificationPropertyName);
		}
	}

	public partial class LicenseSink
	{
		[ThreadStatic]
		private static bool notifying;
		private ILicenseHandler handler;
		private short licenseId;

		public LicenseSink(IMessageSink nextMessageSink, ILicenseHandler handler, short licenseId, string lostLicenseNotificationPropertyName)
		{
			this.vtkLog = new Log(typeof(LicenseSink).FullName);
			this.nextMessageSink = nextMessageSink;
			this.handler = handler;
			this.licenseId = licenseId;
			this.lostLicenseNotificationPropertyName = lostLicenseNotificationPropertyName;
		}

		/// <summary>
		/// Lets a call through only while the license is available; otherwise the owner is told and the call
		/// returns a LicenseException. The object may still be constructed, so that it can be told.
		/// </summary>
		public IMessage SyncProcessMessage(IMessage msg)
		{
			if(notifying) return this.nextMessageSink.SyncProcessMessage(msg);

			if(msg is IConstructionCallMessage)
			{
				IMessage reply = this.nextMessageSink.SyncProcessMessage(msg);
				IConstructionReturnMessage constructed = reply as IConstructionReturnMessage;
				if(constructed != null && constructed.Exception == null) this.ownerObject = constructed.ReturnValue;
				if(!this.Licensed) this.NotifyLostLicense();
				return reply;
			}

			if(!this.Licensed)
			{
				this.NotifyLostLicense();
				return this.Refuse(msg);
			}
			return this.nextMessageSink.SyncProcessMessage(msg);
		}

		/// <summary>
		/// Lets an asynchronous call through only while the license is available.
		/// </summary>
		public IMessageCtrl AsyncProcessMessage(IMessage msg, IMessageSink replySink)
		{
			if(!notifying && !(msg is IConstructionCallMessage) && !this.Licensed)
			{
				this.NotifyLostLicense();
				if(replySink != null) replySink.SyncProcessMessage(this.Refuse(msg));
				return null;
			}
			return this.nextMessageSink.AsyncProcessMessage(msg, replySink);
		}

		private bool Licensed
		{
			get
			{
				try
				{
					return this.handler != null && this.handler.IsLicensed(this.licenseId);
				}
				catch(Exception exception)
				{
					this.vtkLog.PrintError("License check failed: " + exception.Message);
					return false;
				}
			}
		}

		private IMessage Refuse(IMessage msg)
		{
			string method = msg is IMethodMessage ? ((IMethodMessage) msg).MethodName : "call";
			this.vtkLog.PrintError("No license " + this.licenseId + ": " + method + " refused");
			LicenseException exception = new LicenseException(this.ownerObject != null ? this.ownerObject.GetType() : typeof(LicenseSink), this.ownerObject,
				"License " + this.licenseId + " is not available; " + method + " refused.");
			return new ReturnMessage(exception, msg as IMethodCallMessage);
		}

		private void NotifyLostLicense()
		{
			if(this.ownerObject == null || this.lostLicenseNotificationPropertyName == null) return;
			PropertyInfo property = this.ownerObject.GetType().GetProperty(this.lostLicenseNotificationPropertyName);
			if(property == null || !property.CanWrite) return;
			notifying = true;
			try
			{
				property.SetValue(this.ownerObject, true, null);
			}
			catch(Exception exception)
			{
				this.vtkLog.PrintError("Could not tell the owner of the lost license: " + exception.Message);
			}
			finally
			{
				notifying = false;
			}
		}
	}
}

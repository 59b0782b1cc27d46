/*
 * Checks that HaspHandler, with no key present, reports no licenses and refuses guarded calls,
 * even when a valid-looking entry is added to its Available list. LicensedAttribute gives every
 * GuardedProjection a new remoting context that holds a LicenseProperty for feature 7, which uses
 * the static Handler and the object's LicenseLost property. Handler must be set before the guarded
 * object is constructed.
 */
using System;
using System.ComponentModel;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Contexts;
using Obratec.License;
using Xunit;

public class LicenseTests
{
	const short Feature = 7;

	/// <summary>Installs 007's license property on the objects it marks, as the application's guarded classes are.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	class LicensedAttribute : ContextAttribute
	{
		public static ILicenseHandler Handler;

		public LicensedAttribute() : base("Licensed") { }

		/// <summary>
		/// Returning false makes every construction of a marked class get a new context, so
		/// GetPropertiesForNewContext always runs.
		/// </summary>
		public override bool IsContextOK(Context ctx, IConstructionCallMessage msg) { return false; }

		public override void GetPropertiesForNewContext(IConstructionCallMessage msg)
		{
			msg.ContextProperties.Add(new LicenseProperty("License", Handler, Feature, "LicenseLost"));
		}
	}

	[Licensed]
	class GuardedProjection : ContextBoundObject
	{
		public bool LicenseLost { get; set; }
		public int Project() { return 42; }
	}

	[Fact]
	public void WithoutAKeyNoLicenseIsReportedAndGuardedCallsAreRefused()
	{
		int changes = 0;
		using(HaspHandler handler = new HaspHandler(3600000))
		{
			handler.Changed += delegate { changes++; };
			handler.CheckLicenses();

			Assert.Empty(handler.Available);
			Assert.False(handler.IsLicensed(Feature));
			Assert.Equal(0, changes);	// nothing changed since the first check

			// Set before the constructor, because the context property is made during
			// construction.
			LicensedAttribute.Handler = handler;
			GuardedProjection guarded = new GuardedProjection();
			Assert.Throws<LicenseException>(() => guarded.Project());
		}
	}

	[Fact]
	public void AvailableListWithAValidLookingLicenseButNoKeyStillFailsClosed()
	{
		using(HaspHandler handler = new HaspHandler(3600000))
		{
			LicenseInfo info = new LicenseInfo();
			info.Id = Feature;
			info.Count = 5;
			info.Status = LicenseStatus.Valid;
			info.Expire = DateTime.MaxValue;
			// The entry is added by hand, but IsLicensed still answers false with no key.
			handler.Available.Add(info);

			Assert.False(handler.IsLicensed(Feature));
		}
	}
}

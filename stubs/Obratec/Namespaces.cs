// Namespaces of the Obratec framework that the parts import but from which they use no type. Each needs one
// type so the import resolves; these are empty markers.
namespace ErrorLibrary { /// <summary>Marks the namespace.</summary>
	public static class NamespaceMarker { } }
namespace Obratec.Config { /// <summary>Marks the namespace.</summary>
	public static class NamespaceMarker { } }
namespace Obratec.Core { /// <summary>Marks the namespace.</summary>
	public static class NamespaceMarker { } }
namespace Obratec.Core.Debug { /// <summary>Marks the namespace.</summary>
	public static class NamespaceMarker { } }
namespace Obratec.Core.XmlConversion { /// <summary>Marks the namespace.</summary>
	public static class NamespaceMarker { } }
namespace Obratec.Core.XmlConversion.XmlMapping { /// <summary>Marks the namespace.</summary>
	public static class NamespaceMarker { } }
namespace Obratec.Debugging { /// <summary>Marks the namespace.</summary>
	public static class NamespaceMarker { } }
namespace Obratec.Messaging { /// <summary>Marks the namespace.</summary>
	public static class NamespaceMarker { } }
namespace Obratec.Compensation { /// <summary>Marks the namespace.</summary>
	public static class NamespaceMarker { } }
namespace Obratec.CoreLaser.Level { /// <summary>Marks the namespace.</summary>
	public static class NamespaceMarker { } }

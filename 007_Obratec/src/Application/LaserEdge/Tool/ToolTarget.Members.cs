/*
 * Builds tool targets, named and placed at a 3D location, and reads and writes them as XML through
 * a repository that is made on first use.
 */
using System.Xml;
using System.Xml.Schema;

using Obratec.Coordinates;
using Obratec.Repository.XmlRepository;

namespace Obratec.Application.LaserEdge.Tool
{
	public partial class ToolTarget
	{
		public ToolTarget()
		{
			// A target made without values still gets a location object to hold its coordinates.
			_location = new Coord3D();
		}

		public ToolTarget(string name, double x, double y, double z)
		{
			_name = name;
			_location = new Coord3D(x, y, z);
		}

		#region IXmlSerializable Interface
		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			if (Rep == null)
				Rep = new XmlRepository();
			Rep.ReadElements(reader, this);
		}

		public void WriteXml(XmlWriter writer)
		{
			if (Rep == null)
				Rep = new XmlRepository();
			Rep.WriteElements(writer, this);
		}
		#endregion
	}
}

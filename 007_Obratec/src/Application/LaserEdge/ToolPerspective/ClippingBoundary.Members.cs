using System.Xml;
using System.Xml.Schema;

using Obratec.Repository.XmlRepository;

namespace Obratec.Application.LaserEdge.ToolPerspective
{
	public partial class ClippingBoundary
	{
		#region IXmlSerializable interface
		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Reads the boundary and its planes.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			if (Rep == null)
				Rep = new XmlRepository();
			Rep.ReadElements(reader, this, delegate(object plane) { this.Add((ClippingPlane)plane); });
		}

		/// <summary>
		/// Writes the boundary and its planes.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			if (Rep == null)
				Rep = new XmlRepository();
			Rep.WriteElements(writer, this, this.ClippingPlanes);
		}
		#endregion
	}
}

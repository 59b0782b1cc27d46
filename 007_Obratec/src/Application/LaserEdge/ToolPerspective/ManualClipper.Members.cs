/*
 * Serializes a manual clipper to and from XML; both directions share one XmlRepository in Rep.
 */
using System.Xml;
using System.Xml.Schema;

using Obratec.Repository.XmlRepository;

namespace Obratec.Application.LaserEdge.ToolPerspective
{
	public partial class ManualClipper
	{
		#region IXmlSerializable interface
		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			// Made here, so a clipper built without a repository can still be read.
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

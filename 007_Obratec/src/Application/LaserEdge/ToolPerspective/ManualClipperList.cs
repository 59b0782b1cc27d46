/*
 * Untyped ArrayList of manual clippers, marked Serializable and implementing IXmlSerializable.
 * ToolPerspective.ManualClippers holds one; nothing here limits what kind of object can be added.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

using Obratec.CoreLaser.Projection.Clipping;
using Obratec.Repository.XmlRepository;

namespace Obratec.Application.LaserEdge.ToolPerspective
{
	/// <summary>
	/// Summary description for ManualClipperList.
	/// </summary>
	[Serializable()]
	public partial class ManualClipperList: ArrayList, IXmlSerializable
	{
		XmlRepository Rep;
	}
}

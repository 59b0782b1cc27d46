using System.Collections;
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Obratec.Repository.XmlRepository;

namespace Obratec.Application.LaserEdge.ToolPerspective
{
	public partial class LaserTargetSet
	{
		private int					_capacity;
		private LaserTarget			_curTarget;

		public int Add(LaserTarget target)
		{
			return base.Add(target);
		}

		/// <summary>
		/// Inserts a target at an index.
		/// </summary>
		public void Insert(LaserTarget target, int index)
		{
			base.Insert(index, target);
		}

		public void Remove(LaserTarget target)
		{
			base.Remove(target);
		}

		/// <summary>
		/// The number of targets the set is to hold; missing control targets are added up to it.
		/// </summary>
		[Browsable(false)]
		public int Capacity
		{
			get{ return(_capacity);}
			set{ _capacity = value;}
		}

		/// <summary>
		/// The targets of the set.
		/// </summary>
		[Browsable(false)]
		public IList LaserTargets
		{
			get{ return(List);}
		}

		/// <summary>
		/// The target currently worked on.
		/// </summary>
		[Browsable(false), XmlIgnore]
		public LaserTarget CurTarget
		{
			get{ return(_curTarget);}
			set{ _curTarget = value;}
		}

		#region IXmlSerializable interface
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

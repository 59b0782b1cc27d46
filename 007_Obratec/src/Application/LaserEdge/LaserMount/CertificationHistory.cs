/*
 * Serializable dictionary of CertificationInfo entries, keyed by the text form of a DateTime
 * rather than by the DateTime itself.
 */
using System;
using System.Collections;



namespace Obratec.Application.LaserEdge.LaserMount
{
	[Serializable]
	public class CertificationHistory: DictionaryBase
	{
		#region Indexers

		public virtual CertificationInfo this[DateTime date]
		{
			get
			{
				// The date is turned into a string with ToString(), so a lookup only matches keys
				// stored under that same text; Hashtable returns null for a missing key, and the
				// cast then yields null.
				return((CertificationInfo)InnerHashtable[date.ToString()]);
			}
		}
		
		public virtual ICollection Values
		{
			get
			{
				return(InnerHashtable.Values);
			}
		}

		public virtual ICollection Keys
		{
			get
			{
				return(InnerHashtable.Keys);
			}
		}



		#endregion
	}
}

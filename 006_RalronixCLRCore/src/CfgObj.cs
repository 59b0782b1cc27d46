/*
 * Reads and writes a sectioned text configuration by reflecting over the runtime type's public
 * properties that carry a ClrCfgFileAttribute. GetEntries collects and sorts those properties.
 * ToString walks that list, formats each value by its runtime type, and starts a "[section]"
 * header whenever the category changes. FromString splits each line into name, value and comment,
 * then hands them to OnEntryParsed, which finds the matching entry and converts the text back
 * according to the property type. Errors gather in a builder that each FromString call resets, and
 * each error is tagged with the current line number.
 */
using System;

using System.Collections.Generic;

using System.Text;

using System.ComponentModel;

using System.Reflection;

using System.IO;

using System.Globalization;



namespace Ralronix.CLR.Core
{
	/// <summary>
	/// CfgObj encapsulates the mechanics of getting and setting configuration data,
	/// and reading/writing config text.
	/// </summary>
	public class CfgObj
	{
		#region Constructors
		/// <summary>
		/// Only derived classes can construct this. The name goes through CfgName, which is itself
		/// a config entry, so it is written and read back like any subclass property.
		/// </summary>
		protected CfgObj(string strName, ConfigType typ)
		{
			CfgName = strName;
			_myType = typ;
		}
		#endregion

		#region Properties
		[Browsable(false)]
		public ConfigType ConfigType
		{
			get
			{
				return _myType;
			}
		}
		[ClrCfgFile(-1, 1, "")]
		[ReadOnly(true)]
		public string CfgName
		{
			get
			{
				return _strName;
			}
			set
			{
				_strName = value;
			}
		}
		#endregion

		#region Public Methods
		public bool FromString(string str)
		{
			StringReader sr = new StringReader(str);
			return FromString(sr);
		}
		/// <summary>
		/// Every entry line must hold a space between name and value. Exceptions from the Parse
		/// helpers on malformed numbers or booleans propagate to the caller rather than being
		/// recorded as errors.
		/// </summary>
		public virtual bool FromString(TextReader sr)
		{
			//reset needed member vars
			_sbError = new StringBuilder();
			_nCurLine = 0;
			string strSec = "";
			string strIn = "";
			//cache the info so we don't have to find it many times.
			List<CfgEntryInfo> entries = GetEntries();
			while ((strIn = sr.ReadLine()) != null)
			{
				_nCurLine++;
				if (strIn.Length == 0)
				{
					//empty, skip
					continue;
				}
				if ((strIn.Length == 1) && (strIn[0] == '\0'))
				{
					//for some reason my code is generating a file with a single character null at the end.
					continue;
				}
				// A header must fill the whole untrimmed line, e.g. "[General]" sets strSec to
				// "General" for all following entries.
				if (strIn.StartsWith("[") && strIn.EndsWith("]"))
				{
					//found a section
					strSec = strIn.Substring(1, strIn.Length - 2); //exclude square brackets
					continue;
				}
				//found a normal entry;
				int nSpaceLoc = strIn.IndexOf(' ');
				// Example: "Speed 1.5 // m/s" gives strEntry "Speed" and, after the trim, strVal
				// "1.5 // m/s".
				string strEntry = strIn.Substring(0, nSpaceLoc);
				string strVal = strIn.Substring(nSpaceLoc);
				strVal = strVal.Trim();
				string strComment = "";
				//anything after // is a comment
				int nSlashLoc = strVal.IndexOf("//", 0);
				if (nSlashLoc >= 0)
				{
					strComment = strVal.Substring(nSlashLoc);
					strVal = strVal.Substring(0, nSlashLoc);
				}
				else
				{
					//or as a fallback, treat anything after a space (outside quotes and list separators) as a comment.
					int nStart = 0;
					// Example: "\"a b\" note" finds the closing quote at 4, so the space search
					// starts there and the comment is "note". Without a closing quote the search
					// starts at 0.
					if (strVal.StartsWith("\""))
					{
						int nQuote = strVal.IndexOf('"', 1);
						nStart = (nQuote >= 0) ? nQuote : 0;
					}
					nSlashLoc = strVal.IndexOf(" ", nStart);
					// Spaces after list commas belong to the value. With "1, 2, 3 extra" the
					// spaces at 2 and 5 are skipped, and the split at 7 leaves value "1, 2, 3" and
					// comment "extra".
					while (nSlashLoc > 0 && strVal[nSlashLoc - 1] == ',')
					{
						nSlashLoc = strVal.IndexOf(" ", nSlashLoc + 1);
					}
					if (nSlashLoc >= 0)
					{
						strComment = strVal.Substring(nSlashLoc);
						strVal = strVal.Substring(0, nSlashLoc);
					}
				}
				strEntry = strEntry.Trim();
				strVal = strVal.Trim();
				strComment = strComment.Trim();
				// The name, value and comment are all trimmed before dispatch. A subclass
				// overriding OnEntryParsed receives the cached entry list so it can do its own
				// lookup.
				OnEntryParsed(entries, strSec, strEntry, strVal, strComment);
			}
			// Parsing counts as successful only when no AddError call occurred during this pass.
			return (ParsingError.Length == 0);
		}
		[Browsable(false)]
		public string ParsingError
		{
			get
			{
				if (_sbError != null)
				{
					return _sbError.ToString();
				}
				return "";
			}
		}
		protected void AddError(string str)
		{
			if (_sbError != null)
			{
				_sbError.AppendFormat("Line {0}: {1}\n", _nCurLine, str);
			}
		}
		/// <summary>
		/// The lookup is a linear, case-sensitive match on both section and name. Properties whose
		/// type is not listed below are silently left unchanged.
		/// </summary>
		protected virtual void OnEntryParsed(List<CfgEntryInfo> entries, string strSection, string strEntry, string strValue, string strComment)
		{
			CfgEntryInfo info = null;
			//lookup info
			foreach (CfgEntryInfo entry in entries)
			{
				if (entry.Category == strSection && entry.Name == strEntry)
				{
					info = entry;
					break;
				}
			}
			if (info == null)
			{
				AddError(String.Format("Unknown category/name {0}/{1} encountered", strSection, strEntry));
				return;
			}
			// Each type written by ToString is read back here.
			Type t = info.PropType;
			if (t == typeof(string))
			{
				// ParseString strips the quotes that the string overload of OutputEntry adds.
				info.SetValue(this, ParseString(strValue));
			}
			else if (t == typeof(float))
			{
				info.SetValue(this, ParseFloat(strValue));
			}
			else if (t == typeof(int))
			{
				info.SetValue(this, ParseInt(strValue));
			}
			else if (t == typeof(bool))
			{
				info.SetValue(this, ParseBool(strValue));
			}
			else if (t == typeof(double))
			{
				info.SetValue(this, ParseDouble(strValue));
			}
			else if (t == typeof(double[]))
			{
				// Arrays come back from the comma-separated form written by the array overloads of
				// OutputEntry.
				info.SetValue(this, ParseArray<double>(strValue, ParseDouble));
			}
			else if (t == typeof(int[]))
			{
				info.SetValue(this, ParseArray<int>(strValue, ParseInt));
			}

		}
		/// <summary>
		/// Values whose runtime type is not handled below, including null, are skipped and never
		/// written.
		/// </summary>
		public override string ToString()
		{
			_sbOut = new StringBuilder();
			_strCurSec = "";
			List<CfgEntryInfo> entries = GetEntries();
			foreach (CfgEntryInfo entry in entries)
			{
				object obj = entry.Value(this);
				if (obj is string)
				{
					OutputEntry(entry.Category, entry.Name, (string)obj, entry.Comment);
				}
				else if(obj is float)
				{
					// The float widens to double and uses the double overload with the entry's
					// format specifier.
					OutputEntry(entry.Category, entry.Name, (float)obj, entry.FormatSpecifier, entry.Comment);
				}
				else if (obj is double)
				{
					OutputEntry(entry.Category, entry.Name, (double)obj, entry.FormatSpecifier, entry.Comment);
				}
                else if (obj is double[])
                {
                    OutputEntry(entry.Category, entry.Name, (double[])obj, entry.FormatSpecifier, entry.Comment);
                }
				else if (obj is int)
				{
					OutputEntry(entry.Category, entry.Name, (int)obj, entry.Comment);
				}
                else if (obj is int[])
                {
                    OutputEntry(entry.Category, entry.Name, (int[])obj, entry.Comment);
                }
				else if (obj is bool)
				{
					OutputEntry(entry.Category, entry.Name, (bool)obj, entry.Comment);
				}
			}
			// Adds one trailing newline after the last entry.
			_sbOut.Append('\n',1);
			return _sbOut.ToString();
		}
		#endregion

		#region Protected Methods
		protected void OutputEntry(string strSection, string strEntry, string strValue, string strComment)
		{
			OutputEntryInternal(strSection, strEntry, String.Format("\"{0}\"", strValue), strComment);
		}
		protected void OutputEntry(string strSection, string strEntry, double rVal, string strFormat, string strComment)
		{
			// Invariant culture keeps '.' as the decimal point, matching the invariant parse in
			// ParseDouble.
			string str = rVal.ToString(strFormat, CultureInfo.InvariantCulture);
            OutputEntryInternal(strSection, strEntry, str, strComment);
        }
        /// <summary>
        /// Example: {1.5, 2} with "F1" gives "1.5, 2.0". An empty array writes "", which ParseArray
        /// reads back as an empty array.
        /// </summary>
        protected void OutputEntry(string strSection, string strEntry, double[] rVal, string strFormat, string strComment)
        {
            //write a comma separated list
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < rVal.Length; i++)
            {
                sb.Append(rVal[i].ToString(strFormat, CultureInfo.InvariantCulture));
                if (i < rVal.Length - 1)
                {
                    sb.Append(", ");
                }
            }
            string str = sb.ToString();
            OutputEntryInternal(strSection, strEntry, str, strComment);
        }
		protected void OutputEntry(string strSection, string strEntry, int nVal, string strComment)
		{
			string str = nVal.ToString(CultureInfo.InvariantCulture);
            OutputEntryInternal(strSection, strEntry, str, strComment);
        }
        protected void OutputEntry(string strSection, string strEntry, int[] nVal, string strComment)
        {
            //unlike single ints, we'll output a comma separated list of array ints
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < nVal.Length; i++)
            {
                sb.Append(nVal[i].ToString(CultureInfo.InvariantCulture));
                if (i < nVal.Length - 1)
                {
                    sb.Append(", ");
                }
            }
            string str = sb.ToString();
            OutputEntryInternal(strSection, strEntry, str, strComment);
        }
		protected void OutputEntry(string strSection, string strEntry, bool bVal, string strComment)
		{
			// Writes "True" or "False", which Boolean.Parse accepts when reading back.
			string str = bVal.ToString(CultureInfo.InvariantCulture);
            OutputEntryInternal(strSection, strEntry, str, strComment);
		}
		protected void OutputEntryInternal(string strSection, string strEntry, string strValue, string strComment)
		{
			// Because _strCurSec starts as "", the first non-empty category emits a blank line and
			// then its header.
			if (_strCurSec != strSection)
			{
				_sbOut.Append("\n");
				_sbOut.AppendFormat("[{0}]\n", strSection);
				_strCurSec = strSection;
				
			}
			//comments need to start with // 
			string strFinalComment = strComment;
			// A bare comment such as "units" becomes "// units". An empty comment stays empty.
			// Fallback comments that were read without "//" gain the prefix on the next write.
			if (!strComment.StartsWith("//")
				&& strComment.Length > 0)
			{
				strFinalComment = "// " + strComment;
			}
			// Name and value are left-aligned in 24-character columns. Longer text is not cut; it
			// pushes the following column right.
			_sbOut.AppendFormat("{0,-24} {1,-24} {2}\n",
				strEntry, strValue, strFinalComment);
		}
		#endregion

		#region Private Methods
		protected float ParseFloat(string str)
		{
			return float.Parse(str, CultureInfo.InvariantCulture);
		}
		protected int ParseInt(string str)
		{
			return int.Parse(str, CultureInfo.InvariantCulture);
		}
		protected bool ParseBool(string str)
		{
			return Boolean.Parse(str);
		}
		/// <summary>
		/// Removes one surrounding pair of double quotes. A value that is not fully quoted is
		/// returned unchanged.
		/// </summary>
		protected string ParseString(string str)
		{
			//strip the quotes
			if ((str.Length >= 1) && (str[0] == '"') && (str[str.Length - 1] == '"'))
			{
				return str.Substring(1, str.Length - 2);
			}
			return str;
		}
		private double ParseDouble(string str)
		{
			return double.Parse(str, CultureInfo.InvariantCulture);
		}
		/// <summary>
		/// Example: "1, 2,3" splits into "1", " 2" and "3", and each part is trimmed before
		/// parsing. An empty string yields an empty array rather than a failed parse of "".
		/// </summary>
		private T[] ParseArray<T>(string str, Converter<string, T> parse)
		{
			// The comma separated list that OutputEntry writes for an array.
			string[] parts = (str.Length == 0) ? new string[0] : str.Split(',');
			return Array.ConvertAll(parts, part => parse(part.Trim()));
		}

		/// <summary>
		/// GetType gives the runtime subclass, so its public properties, including inherited ones,
		/// are scanned. Only properties with exactly one ClrCfgFileAttribute become entries. Sort
		/// relies on the ordering defined by CfgEntryInfo, which fixes both the write order and the
		/// section grouping.
		/// </summary>
		public List<CfgEntryInfo> GetEntries()
		{
			List<CfgEntryInfo> entries = new List<CfgEntryInfo>();
			Type myType = GetType(); //Type of *this class not the locally declared one.
			//store the ConfigEntries we find in this class
			foreach (PropertyInfo propInfo in myType.GetProperties())
			{
				Object[] attribs = propInfo.GetCustomAttributes(typeof(ClrCfgFileAttribute), false);
				if (attribs != null && attribs.Length == 1)
				{
					//found a match
					ClrCfgFileAttribute attrib = attribs[0] as ClrCfgFileAttribute;
					entries.Add(new CfgEntryInfo(attrib, propInfo));
				}
			}
			entries.Sort();
			return entries;
		}
		#endregion

		#region Private Variables
		const int c_nMinCfgEntryWidth = 24;
		StringBuilder _sbError;
		int _nCurLine;
		protected StringBuilder _sbOut;
		protected ConfigType _myType = ConfigType.CFG_UNKNOWN;
		string _strName = "";
		protected string _strCurSec="";
		#endregion
	}
}

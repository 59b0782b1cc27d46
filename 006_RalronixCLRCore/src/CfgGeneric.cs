using System;
using System.Collections.Generic;

namespace Ralronix.CLR.Core
{
    /// <summary>
    /// A configuration group kept as text: every entry of the configuration text that is not a
    /// tagged property is stored under its section and name, in the order first seen, and is
    /// written back by ToString. Typed views such as CfgCompensation read and write the entries
    /// through the indexer.
    /// </summary>
    public class CfgGeneric : CfgObj
    {
        // each entry: section, name, value, comment
        private List<string[]> _entries = new List<string[]>();

        public CfgGeneric(ConfigType typ)
            : base(typ.ToString(), typ)
        {
        }

        /// <summary>
        /// The stored text of an entry, or null if there is none. A null section on get finds the
        /// entry in whichever section holds it first; on set it changes that entry, or adds the
        /// entry before any section header.
        /// </summary>
        public string this[string strSection, string strKey]
        {
            get
            {
                string[] entry = Find(strSection, strKey);
                return (entry != null) ? entry[2] : null;
            }
            set
            {
                SetEntry(strSection, strKey, value, null);
            }
        }

        protected override void OnEntryParsed(List<CfgEntryInfo> entries, string strSection, string strEntry, string strValue, string strComment)
        {
            foreach (CfgEntryInfo info in entries)
            {
                if (info.Category == strSection && info.Name == strEntry)
                {
                    base.OnEntryParsed(entries, strSection, strEntry, strValue, strComment);
                    return;
                }
            }
            // Without a // comment CfgObj cuts the value at its first space outside quotes and list
            // separators; a quoted value left open there is joined back here.
            if (strValue.StartsWith("\"") && !strValue.EndsWith("\"") && !strComment.StartsWith("//"))
            {
                strValue = strValue + " " + strComment;
                strComment = "";
            }
            SetEntry(strSection, strEntry, strValue, strComment);
        }

        public override string ToString()
        {
            // The tagged properties first, as CfgObj writes them, without its closing blank line.
            string strTagged = base.ToString();
            _sbOut = new System.Text.StringBuilder(strTagged.Substring(0, strTagged.Length - 1));
            foreach (string[] entry in _entries)
            {
                OutputEntryInternal(entry[0], entry[1], entry[2], entry[3]);
            }
            _sbOut.Append('\n', 1);
            return _sbOut.ToString();
        }

        private string[] Find(string strSection, string strKey)
        {
            foreach (string[] entry in _entries)
            {
                if ((strSection == null || entry[0] == strSection) && entry[1] == strKey)
                {
                    return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// Changes the value (and the comment, when one is given) of an existing entry, or adds
        /// the entry after the last one of its section so that a section stays in one block.
        /// </summary>
        private void SetEntry(string strSection, string strKey, string strValue, string strComment)
        {
            string[] entry = Find(strSection, strKey);
            if (entry != null)
            {
                entry[2] = strValue;
                if (strComment != null)
                {
                    entry[3] = strComment;
                }
                return;
            }
            if (strSection == null)
            {
                strSection = "";
            }
            int nInsert = _entries.Count;
            for (int i = 0; i < _entries.Count; i++)
            {
                if (_entries[i][0] == strSection)
                {
                    nInsert = i + 1;
                }
            }
            _entries.Insert(nInsert, new string[] { strSection, strKey, strValue, strComment ?? "" });
        }
    }
}

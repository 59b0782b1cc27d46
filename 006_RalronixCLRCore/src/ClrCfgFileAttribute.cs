using System;

namespace Ralronix.CLR.Core
{
    /// <summary>
    /// Marks a CfgObj property as an entry of the configuration text. The entry is written under
    /// the section named by strCategory ("" = before any section header). Entries are sorted by
    /// category order, then by entry order, so the entries of one section stay together.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ClrCfgFileAttribute : Attribute
    {
        private int _nCategoryOrder;
        private int _nEntryOrder;
        private string _strCategory;
        private string _strComment = "";
        private string _strFormatSpecifier = "R";

        public ClrCfgFileAttribute(int nCategoryOrder, int nEntryOrder, string strCategory)
        {
            _nCategoryOrder = nCategoryOrder;
            _nEntryOrder = nEntryOrder;
            _strCategory = strCategory;
        }

        public int CategoryOrder
        {
            get { return _nCategoryOrder; }
        }
        public int EntryOrder
        {
            get { return _nEntryOrder; }
        }
        public string Category
        {
            get { return _strCategory; }
        }
        /// <summary>
        /// Comment written after the value.
        /// </summary>
        public string Comment
        {
            get { return _strComment; }
            set { _strComment = value; }
        }
        /// <summary>
        /// Format used for float and double values; "R" keeps every digit.
        /// </summary>
        public string FormatSpecifier
        {
            get { return _strFormatSpecifier; }
            set { _strFormatSpecifier = value; }
        }
    }
}

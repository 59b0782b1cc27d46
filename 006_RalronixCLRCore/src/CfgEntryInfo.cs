using System;
using System.Reflection;

namespace Ralronix.CLR.Core
{
    /// <summary>
    /// One configuration entry found on a CfgObj: the property carrying a ClrCfgFileAttribute
    /// together with that attribute. Sorts in the order the entries are written.
    /// </summary>
    public class CfgEntryInfo : IComparable<CfgEntryInfo>
    {
        private ClrCfgFileAttribute _attrib;
        private PropertyInfo _propInfo;

        public CfgEntryInfo(ClrCfgFileAttribute attrib, PropertyInfo propInfo)
        {
            _attrib = attrib;
            _propInfo = propInfo;
        }

        public string Category
        {
            get { return _attrib.Category; }
        }
        public string Name
        {
            get { return _propInfo.Name; }
        }
        public string Comment
        {
            get { return _attrib.Comment; }
        }
        public string FormatSpecifier
        {
            get { return _attrib.FormatSpecifier; }
        }
        public Type PropType
        {
            get { return _propInfo.PropertyType; }
        }

        public object Value(object obj)
        {
            return _propInfo.GetValue(obj, null);
        }
        public void SetValue(object obj, object val)
        {
            _propInfo.SetValue(obj, val, null);
        }

        /// <summary>
        /// By category order, then category name, then entry order, then name.
        /// </summary>
        public int CompareTo(CfgEntryInfo other)
        {
            int nCmp = _attrib.CategoryOrder.CompareTo(other._attrib.CategoryOrder);
            if (nCmp == 0)
            {
                nCmp = String.CompareOrdinal(Category, other.Category);
            }
            if (nCmp == 0)
            {
                nCmp = _attrib.EntryOrder.CompareTo(other._attrib.EntryOrder);
            }
            if (nCmp == 0)
            {
                nCmp = String.CompareOrdinal(Name, other.Name);
            }
            return nCmp;
        }
    }
}

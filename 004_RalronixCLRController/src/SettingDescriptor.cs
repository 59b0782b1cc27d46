using System;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Controller
{
    /// <summary>
    /// Defines a setting of a target.
    /// </summary>
    public class SettingDescriptor
    {
        /// <summary>
        /// The type of the setting value
        /// </summary>
        protected Type _typSettingType;

        /// <summary>
        /// The unit type for the setting value
        /// </summary>
        protected SettingUnitType _settingUnitType;

        /// <summary>
        /// The default value of the setting value
        /// </summary>
        protected object _objDefaultValue;

        /// <summary>
        /// The name of the setting
        /// </summary>
        protected string _strName = "";

        /// <summary>
        /// The localized name of this setting
        /// </summary>
        protected string _strLocalizedName = "";

        /// <summary>
        /// The description of this setting
        /// </summary>
        protected string _strDescription = "";

        /// <summary>
        /// Enumeration of units
        /// </summary>
        public enum SettingUnitType
        {
            /// <summary>
            /// No units
            /// </summary>
            None,

            /// <summary>
            /// Length
            /// </summary>
            Length,

            /// <summary>
            /// Angle
            /// </summary>
            Angle,

            /// <summary>
            /// Temperature
            /// </summary>
            Temperature,

            /// <summary>
            /// Pressure
            /// </summary>
            Pressure,
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public SettingDescriptor() { }

        /// <summary>
        /// Constructor with setting name
        /// </summary>
        /// <param name="strNm">The name of the setting</param>
        /// <param name="strLocalNm">The localized name of the setting</param>
        /// <param name="strDesc">The description of the setting</param>
        /// <param name="typ">The type of the setting</param>
        /// <param name="unit">The types of unit</param>
        /// <param name="defaultVal">The default value of the setting</param>
        public SettingDescriptor(
            string strNm, string strLocalNm, 
            string strDesc, Type typ, 
            SettingUnitType unit, object defaultVal)
        {
            _strName = strNm;
            _strLocalizedName = strLocalNm;
            _strDescription = strDesc;
            _typSettingType = typ;
            _settingUnitType = unit;
            _objDefaultValue = defaultVal;
        }

        /// <summary>
        /// The name of the setting
        /// </summary>
        public string Name { get { return _strName; } }

        /// <summary>
        /// The localized name of the setting
        /// </summary>
        public string LocalizedName { get { return _strLocalizedName; } }

        /// <summary>
        /// The description of the setting
        /// </summary>
        public string Description { get { return _strDescription; } }

        /// <summary>
        /// The type of the setting value
        /// </summary>
        public Type SettingType { get { return _typSettingType; } }

        /// <summary>
        /// The unit type for the setting value
        /// </summary>
        public SettingUnitType UnitType { get { return _settingUnitType; } }

        /// <summary>
        /// The default value of the setting value
        /// </summary>
        public object DefaultValue { get { return _objDefaultValue; } }
    }
}

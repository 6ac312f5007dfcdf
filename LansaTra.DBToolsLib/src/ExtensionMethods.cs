/*
 * Reads the DescriptionAttribute text of an enum value, used for the format and version display
 * names.
 */
using System;
using System.ComponentModel;

namespace LansaTra.DBToolsLib
{
    public static class ExtensionMethods
    {
        public static string GetDescription(this Enum value)
        {
            DescriptionAttribute attr = null;
            Type t = value.GetType();
            string valueName = Enum.GetName(t, value);
            if (valueName != null)
            {
                var field = t.GetField(valueName);
                if (field != null)
                    attr = Attribute.GetCustomAttribute(field,
                        typeof(DescriptionAttribute))
                        as DescriptionAttribute;
            }

            // Returns null when the value has no enum name or no Description attribute.
            // DataFormat.DBDUMP gives "DBDump (REC)".
            return attr != null ? attr.Description : null;
        }
    }
}

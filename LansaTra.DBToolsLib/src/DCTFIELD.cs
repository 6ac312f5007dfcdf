/*
 * A field definition in the data dictionary: its name, its byte offset and length within the
 * record, a type code from the constants below, and its count of decimal places.
 */
using System;

namespace LansaTra.DBToolsLib
{
    /// <summary>
    /// field definition; type is one of the FIELD_TYPE_* values
    /// </summary>
    public class DCTFIELD
    {
        /// <summary>
        /// Type codes held in type.
        /// </summary>
        public const ushort FIELD_TYPE_CHAR = 1;
        public const ushort FIELD_TYPE_BINARY = 2;
        public const ushort FIELD_TYPE_DATE = 3;
        public const ushort FIELD_TYPE_TIME = 4;
        public const ushort FIELD_TYPE_DOUBLE = 5;
        public const ushort FIELD_TYPE_DECIMAL = 6;
        public const ushort FIELD_TYPE_INT16 = 7;
        public const ushort FIELD_TYPE_INT32 = 8;
        public const ushort FIELD_TYPE_UINT16 = 9;
        public const ushort FIELD_TYPE_INT64 = 10;

        public string fieldName;
        public ushort offset;
        public ushort length;
        public ushort type;
        /// <summary>
        /// For a DECIMAL field, bcdToDecimal divides the value by ten this many times, so digits
        /// 12345 with 2 decimals read as 123.45.
        /// </summary>
        public ushort numDecimals;
    }
}

using System;

namespace LansaTra.DBToolsLib
{
    /// <summary>
    /// table definition, as held in DATADICT and in a DBDump dictionary
    /// </summary>
    public class DCTTABLE
    {
        /// <summary>
        /// Table flag: the four audit stamp fields (date, time, user, org) start at firstAuditFld.
        /// </summary>
        public const ushort AUDIT_STAMP_FLAG = 0x0002;

        public string tableName;
        public ushort reclen;
        public ushort numFields;
        public ushort numKeys;
        public ushort flgs;
        public ushort firstAuditFld;
        public DCTFIELD[] fields;
        public DCTKEY[] keys;
    }
}

using System;

namespace LansaTra.DBToolsLib
{
    /// <summary>
    /// key definition; segments are ordinals into the table's fields
    /// </summary>
    public class DCTKEY
    {
        public ushort flgs;
        public ushort numSegments;
        public ushort[] segments;
    }
}

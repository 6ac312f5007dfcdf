using System;

namespace LansaTra.DBToolsLib
{
    /// <summary>
    /// kind of database: a company, the system database, or a dataset held in files
    /// </summary>
    public enum OrgType
    {
        UNKNOWN,
        SYSTEM,
        COMPANY,
        File
    }
}

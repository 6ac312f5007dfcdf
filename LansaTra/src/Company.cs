/*
 * Holds one company database's descriptive data, all loaded in the constructor: active
 * applications, organization ID, name and functional currency from CSCOM, and the data dictionary
 * table definitions. Later callers query these cached values. IsOptionalFieldTable decides from
 * column shape alone which tables hold optional-field data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using LansaTra.DBToolsLib;

namespace LansaTra
{
    public class Company
    {
        string _databaseName;
        string _orgId;
        string _companyName;
        string _functionalCurrency;
        private List<AccpacApp> _apps;

        private List<DCTTABLE> _dcttbls;

        /// <summary>
        /// Loads the data in order; any failure shows a message box and is rethrown wrapped, so no
        /// half-filled Company is returned. The result of GetCompanyInformation is ignored, so an
        /// empty CSCOM leaves the ID, name and currency null.
        /// </summary>
        public Company(SqlConnection conn, string dbname)
        {
            _databaseName = dbname;

            try
            {
                _apps = AccpacApp.GetActiveApps(conn);
                GetCompanyInformation(conn);
                _dcttbls = Datadict.GetTableDefinitions(conn);
            }
            catch (Exception ex)
            {
                string message = $"Exception thrown while reading information for database {dbname}";

                MessageBox.Show(message);
                throw new Exception(message, ex);
            }
        }

        public string OrgID { get { return _orgId; } }
        public string DatabaseName { get { return _databaseName; } }
        public string CompanyName { get { return _companyName; } }

        public string FunctionalCurrency { get { return _functionalCurrency; } }

        public List<AccpacApp> ActiveApps { get { return _apps; } }
        public bool IsAppActive(string appId)
        {
            if (_apps != null)
            {
                foreach (var app in _apps)
                {
                    if (app.Id.Equals(appId))
                        return true;
                }
            }
            return false;
        }

        #region Data dictionary methods
        public List<DCTTABLE> Tables { get { return _dcttbls; } }
        public bool TableExists(string tableName)
        {
            return (TableDictionary(tableName) != null);
        }

        /// <summary>
        /// Trims trailing spaces and upper-cases the argument, then compares exactly, so "abc  "
        /// finds table "ABC". Returns null when no table matches.
        /// </summary>
        public DCTTABLE TableDictionary(string tableName)
        {
            string tblname = tableName.TrimEnd().ToUpper();

            foreach (var table in _dcttbls)
            {
                if (table.tableName == tblname)
                    return table;
            }
            return null;
        }

        /// <summary>
        /// True only when the column exists with both the given type code and the given length.
        /// </summary>
        private static bool FieldIs(string fieldName, Dictionary<string, DCTFIELD> ddflds, int dbType, int dbLength)
        {
            if (!ddflds.ContainsKey(fieldName))
                return false;
            if (ddflds[fieldName].type != dbType)
                return false;
            if (ddflds[fieldName].length != dbLength)
                return false;
            return true;
        }

        /// <summary>
        /// A table counts as an optional-field table when OPTFIELD is a char column of length 12
        /// and TYPE, LENGTH and DECIMALS are INT16 columns of length 2. Other columns are ignored,
        /// and ToDictionary throws if two fields share a name.
        /// </summary>
        public static bool IsOptionalFieldTable(DCTTABLE table)
        {
            var ddflds = table.fields.ToDictionary(fld => fld.fieldName);

            if (!FieldIs("OPTFIELD", ddflds, DCTFIELD.FIELD_TYPE_CHAR, 12))
                return false;

            if (!FieldIs("TYPE", ddflds, DCTFIELD.FIELD_TYPE_INT16, 2))
                return false;

            if (!FieldIs("LENGTH", ddflds, DCTFIELD.FIELD_TYPE_INT16, 2))
                return false;

            if (!FieldIs("DECIMALS", ddflds, DCTFIELD.FIELD_TYPE_INT16, 2))
                return false;

            return true;
        }
        #endregion

        /// <summary>
        /// Reads only the first CSCOM row and returns false when there is none. ORGID and CONAME
        /// are trimmed of trailing spaces, while HOMECUR is kept as read. The finally block closes
        /// the reader even when an error occurs.
        /// </summary>
        private bool GetCompanyInformation(SqlConnection conn)
        {
            string sql = "SELECT [ORGID],[CONAME],[HOMECUR],[PERDFSC] from [CSCOM]";
            SqlDataReader reader = null;

            try
            {
                var cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                reader = cmd.ExecuteReader();

                if (reader.HasRows)
                {
                    if (reader.Read())
                    {
                        _orgId = reader.GetString(reader.GetOrdinal("ORGID")).TrimEnd();
                        _companyName = reader.GetString(reader.GetOrdinal("CONAME")).TrimEnd();

                        _functionalCurrency = reader.GetString(reader.GetOrdinal("HOMECUR"));
                        return true;
                    }
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            return false;
        }
    }
}

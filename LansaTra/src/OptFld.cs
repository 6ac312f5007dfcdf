/*
 * Loads every optional field definition, together with its allowed values, into a dictionary keyed
 * by the trimmed field name. One query LEFT JOINs the CSOPTFH header table to the CSOPTFD value
 * table. The rows are ordered by field, then value, so all rows for one field arrive together. The
 * read loop relies on that order: it starts a new OptFld whenever the field name changes and
 * appends each non-null value row to the current one. Built-in yes/no fields that have no value
 * rows get a synthesized No/Yes list.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Xml.Serialization;


namespace LansaTra
{
    public class OptFld
    {

        public string name;
        public string description;
        public Type type;
        public int length;
        public int decimals;
        public bool allownull;
        public bool validate;
        public int values;
        public List<OptFldValue> valueList;

        /// <summary>
        /// The numbers are the codes stored in the TYPE column. The casts below do not check them,
        /// so an unlisted code becomes an unnamed Type value.
        /// </summary>
        public enum Type { Text = 1, Date = 3, Time = 4, Number = 6, Integer = 8, YesNo = 9, Amount = 100 };

        /// <summary>
        /// conn must already be open for ExecuteReader to succeed. An empty header table yields an
        /// empty dictionary.
        /// </summary>
        public static Dictionary<string, OptFld> GetOptFlds(SqlConnection conn)
        {
            Dictionary<string, OptFld> optFlds = new Dictionary<string, OptFld>();
            // The LEFT JOIN keeps fields that have no value rows. Such a field comes back as one
            // row whose d columns are all NULL.
            string sql = "SELECT h.[OPTFIELD],h.[FDESC],h.[TYPE],h.[LENGTH],h.[DECIMALS],h.[ALLOWNULL],h.[VALIDATE],h.[VALUES],d.[VALUE],d.[SORTEDVAL],d.[VDESC] "
                       + "FROM [CSOPTFH] h "
                       + "LEFT JOIN [CSOPTFD] d on d.[OPTFIELD]=h.[OPTFIELD] "
                       + "ORDER BY h.[OPTFIELD], d.[VALUE]";
            SqlDataReader rdr = null;
            try
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                rdr = cmd.ExecuteReader();
                if (rdr.HasRows)
                {
                    OptFld optFld = null;
                    while (rdr.Read())
                    {
                        string optField = rdr.GetString(rdr.GetOrdinal("OPTFIELD")).TrimEnd();
                        // A new object is created only when the name differs from the previous
                        // row's name. Without the ORDER BY, one field could be split across
                        // several objects, and the second Add would throw.
                        if (optFld == null || optFld.name != optField)
                        {
                            optFld = new OptFld
                            {
                                name = optField,
                                description = rdr.GetString(rdr.GetOrdinal("FDESC")),
                                type = (Type)rdr.GetInt16(rdr.GetOrdinal("TYPE")),
                                length = rdr.GetInt16(rdr.GetOrdinal("LENGTH")),
                                decimals = rdr.GetInt16(rdr.GetOrdinal("DECIMALS")),
                                allownull = rdr.GetInt16(rdr.GetOrdinal("ALLOWNULL")) != 0,
                                validate = rdr.GetInt16(rdr.GetOrdinal("VALIDATE")) != 0,
                                values = rdr.GetInt32(rdr.GetOrdinal("VALUES")),
                                valueList = null
                            };
                            // the built-in yes/no optional field has no values table entries
                            // optional field yes/no built-in validation provides the values
                            if (optFld.type == Type.YesNo && optFld.values == 0)
                            {
                                optFld.validate = true;
                                // The count is set to match the two entries added below. Any value
                                // rows that still arrive for this field are appended after them.
                                optFld.values = 2;
                                optFld.valueList = new List<OptFldValue>();
                                optFld.valueList.Add(new OptFldValue { value = "0", sortedval = "0", vdesc = "No" });
                                optFld.valueList.Add(new OptFldValue { value = "1", sortedval = "1", vdesc = "Yes" });
                            }
                            // Dictionary.Add throws on a duplicate key. The grouping above makes
                            // sure each name is added once.
                            optFlds.Add(optFld.name, optFld);
                        }
                        // This skips the all-NULL value row that the LEFT JOIN produces for a
                        // field with no values. For such fields valueList stays null, except for
                        // the yes/no case above.
                        if (!rdr.IsDBNull(rdr.GetOrdinal("VALUE")))
                        {
                            if (optFld.valueList == null)
                            {
                                optFld.valueList = new List<OptFldValue>();
                            }
                            OptFldValue value = new OptFldValue
                            {
                                value = rdr.GetString(rdr.GetOrdinal("VALUE")).TrimEnd(),
                                sortedval = rdr.GetString(rdr.GetOrdinal("SORTEDVAL")).TrimEnd(),
                                vdesc = rdr.GetString(rdr.GetOrdinal("VDESC")).TrimEnd()
                            };
                            optFld.valueList.Add(value);
                        }
                    }
                }
            }
            finally
            {
                if (rdr != null)
                {
                    // The reader is closed in the finally block on both the success path and the
                    // exception path, so the connection is not left holding an open reader.
                    rdr.Close();
                    rdr.Dispose();
                }
            }
            return optFlds;
        }
    }

    /// <summary>
    /// Holds one allowed value of an optional field, with all three strings trimmed of trailing
    /// spaces.
    /// </summary>
    public class OptFldValue
    {
        public string value;
        public string sortedval;
        public string vdesc;
    }
}

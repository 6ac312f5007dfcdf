/*
 * Reads the per-location optional field setup for one application from the table named by appId
 * plus "OFD". It returns one object per row, ordered by location and then by field name. Numeric
 * flag columns become booleans, where any nonzero value means true. The reader is closed on every
 * path, and a table with no rows gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace LansaTra
{
  public class OptFldSetup
  {
    public int location;
    public string name;
    public string defaultValue;
    public OptFld.Type type;
    public int length;
    public int decimals;
    public bool allownull;
    public bool validate;
    public bool autoInsert;
    public bool required;

    public static List<OptFldSetup> GetOptFlds(SqlConnection conn, string appId)
    {
      var optFlds = new List<OptFldSetup>();
      // Doubling "]" keeps appId inside the bracketed identifier. For example, appId "A]" gives
      // the name [A]]OFD].
      var tableName = (appId + "OFD").Replace("]", "]]");
      string sql = string.Format(@"SELECT [LOCATION],[OPTFIELD],[DEFVAL],[TYPE],[LENGTH],[DECIMALS],[ALLOWNULL],[VALIDATE],[INITFLAG],[SWREQUIRED] FROM [{0}] ORDER BY [LOCATION],[OPTFIELD]", tableName);
      SqlDataReader rdr = null;
      try
      {
        SqlCommand cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        rdr = cmd.ExecuteReader();
        if (rdr.HasRows)
        {
          while (rdr.Read())
          {
            var optFld = new OptFldSetup
            {
              location = rdr.GetInt16(rdr.GetOrdinal("LOCATION")),
              name = rdr.GetString(rdr.GetOrdinal("OPTFIELD")).TrimEnd(),
              defaultValue = rdr.GetString(rdr.GetOrdinal("DEFVAL")),
              type = (OptFld.Type)rdr.GetInt16(rdr.GetOrdinal("TYPE")),
              length = rdr.GetInt16(rdr.GetOrdinal("LENGTH")),
              decimals = rdr.GetInt16(rdr.GetOrdinal("DECIMALS")),
              allownull = rdr.GetInt16(rdr.GetOrdinal("ALLOWNULL")) != 0,
              validate = rdr.GetInt16(rdr.GetOrdinal("VALIDATE")) != 0,
              autoInsert = rdr.GetInt16(rdr.GetOrdinal("INITFLAG")) != 0,
              required = rdr.GetInt16(rdr.GetOrdinal("SWREQUIRED")) != 0
            };
            optFlds.Add(optFld);
          }
        }
      }
      finally
      {
        if (rdr != null)
        {
          rdr.Close();
          rdr.Dispose();
        }
      }
      return optFlds;
    }
  }
}

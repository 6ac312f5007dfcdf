/*
 * Builds a dictionary of optional field tables from the descriptor, keyed by table name. It
 * includes only tables for which the company's TableExists check succeeds. For each table it
 * copies the parent table name, applies a "VALUES" fallback for the parent count field, and splits
 * the location text into a list.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace LansaTra
{
    public class OptFldTable
  {
    public string TableName { get; set; }
    public string ParentTableName { get; set; }
    public string ParentValuesCountField { get; set; }
    public List<string> Locations { get; set; }

    public static Dictionary<string, OptFldTable> GetOptFldTables(Company company, OptFldDescriptor optFldDescriptor)
    {
      var optFldTables = new Dictionary<string, OptFldTable>();

      foreach(var module in optFldDescriptor.Modules)
      {
        foreach(var table in module.Tables)
        {
          if (!company.TableExists(table.Name))
          {
            continue;
          }

          var optFldTable = new OptFldTable();
          optFldTable.TableName = table.Name;
          optFldTable.ParentTableName = table.Parent;
          if (string.IsNullOrWhiteSpace(table.ParentCountField))
          {
            // This covers a parent count attribute given as empty or whitespace, which replaces
            // the constructor default.
            optFldTable.ParentValuesCountField = "VALUES";
          }
          else
          {
            optFldTable.ParentValuesCountField = table.ParentCountField;
          }
          if (string.IsNullOrWhiteSpace(table.Location))
          {
            optFldTable.Locations = new List<string>();
          }
          else
          {
            // Empty pieces are dropped, but spaces are kept. For example, "1,,2, 3" gives "1", "2"
            // and " 3".
            optFldTable.Locations = new List<string>(table.Location.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
          }
          // A table name listed under two modules makes Add throw ArgumentException.
          optFldTables.Add(table.Name, optFldTable);
        }
      }
      return optFldTables;
    }
  }
}

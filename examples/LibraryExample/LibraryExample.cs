// A short example of LansaTra.DBToolsLib: reads a company database's data dictionary (Datadict),
// writes it as a CSV dataset (Dataset), writes ARCUS's rows to its data file and reads them back
// (DatasetReader), then drops the dataset.
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using LansaTra.DBToolsLib;

namespace LansaTra.Examples
{
    public static class LibraryExample
    {
        public static int Main(string[] args)
        {
            if (args.Length < 5)
            {
                Console.Error.WriteLine("usage: LibraryExample <server> <login> <password> <company> <folder>");
                return 1;
            }
            var b = new SqlConnectionStringBuilder { DataSource = args[0], UserID = args[1], Password = args[2], InitialCatalog = args[3] };
            using (var conn = new SqlConnection(b.ConnectionString))
            {
                // 1. the company and its tables
                conn.Open();
                OrgType orgType = Datadict.GetOrgType(conn);
                Console.WriteLine($"{args[3]}: {orgType}, tables {string.Join(" ", Datadict.GetTableNames(conn))}");

                // 2. the dictionary as a CSV dataset, loaded again
                Directory.CreateDirectory(args[4]);
                var tables = Datadict.GetTableDefinitions(conn);
                new Dataset(args[4], args[3]).create(tables, Dataset.DataFormat.CSV, orgType, Datadict.GetCollation(conn), Datadict.GetCodePage(conn));
                var dataset = new Dataset(args[4], args[3]);
                Console.WriteLine($"dataset {dataset.getDatasetName()}: {dataset.getTableCount()} tables, version {Dataset.getVersionDesription(dataset.getVersion())}");

                // 3. ARCUS's rows to its CSV data file, and back
                DCTTABLE arcus = dataset.getTable("ARCUS");
                Directory.CreateDirectory(dataset.getDataPath());
                using (var writer = new StreamWriter(dataset.getTableDataFile("ARCUS")))
                using (var reader = new SqlCommand(Datadict.BuildSelectSQL(arcus), conn).ExecuteReader())
                {
                    writer.WriteLine(string.Join(",", arcus.fields.Select(f => f.fieldName)));
                    while (reader.Read())
                        writer.WriteLine(string.Join(",", Enumerable.Range(0, reader.FieldCount).Select(i => CsvValue(reader.GetValue(i)))));
                }
                var rows = new DatasetReader(dataset, "ARCUS");
                while (rows.Read())
                    Console.WriteLine(string.Join(" | ", Enumerable.Range(0, rows.FieldCount).Select(i => rows.GetValue(i))));
                rows.Close();

                // 4. drop the dataset
                dataset.drop();
                Console.WriteLine($"dataset dropped: {!dataset.exists()}");
            }
            return 0;
        }

        // A CSV value as DatasetReader reads it: text quoted, binary as 0x and hex digits.
        static string CsvValue(object value)
        {
            if (value is string s)
                return "\"" + s.Replace("\"", "\"\"") + "\"";
            if (value is byte[] bytes)
                return "0x" + Utility.BytesToHexString(bytes, 0, bytes.Length);
            return value.ToString();
        }
    }
}

// Stands in for what Sage 300 creates for a company (a sample company): the company database with
// its data dictionary, common-services and optional-field tables, its system database, and beside
// them a plain database that is no Sage 300 database. Every table is made through DBToolsLib's own
// Datadict calls, so DATADICT describes each one as the program reads it.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using LansaTra.DBToolsLib;

namespace LansaTra.Stubs
{
    public static class SampleCompany
    {
        public const string OrgId = "SAMINC";

        // The columns every optional-field value table holds after the parent's key fields.
        const string OptCols = "OPTFIELD c12, AUDIT, VALUE c60, TYPE s, LENGTH s, DECIMALS s, ALLOWNULL s, VALIDATE s";

        // Optional fields in CSOPTFH (with their CSOPTFD values): one of each type.
        static readonly (string Name, string Desc, short Type, short Length, short Decimals, short AllowNull, short Validate, string[] Values)[] Fields = {
            ("REGION", "Sales region", 1, 10, 0, 0, 1, new[] { "EAST=Eastern region", "NORTHEAST=North-eastern region", "NORTHWEST=North-western region", "WEST=Western region" }),
            ("NOTES", "Notes", 1, 30, 0, 1, 0, new string[0]),
            ("STARTDATE", "Start date", 3, 8, 0, 1, 0, new string[0]),
            ("STARTTIME", "Start time", 4, 6, 0, 1, 0, new string[0]),
            ("QUANTITY", "Quantity", 6, 10, 0, 0, 0, new string[0]),
            ("PRIORITY", "Priority", 8, 4, 0, 0, 0, new string[0]),
            ("APPROVED", "Approved", 9, 1, 0, 0, 0, new string[0]),
            ("BUDGET", "Budget", 100, 10, 2, 0, 0, new string[0]),
        };

        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: SampleCompany <server> <login> <password> [company [system [plain]]]");
                return 1;
            }
            var b = new SqlConnectionStringBuilder { DataSource = args[0], UserID = args[1], Password = args[2], InitialCatalog = "master" };
            Create(b.ConnectionString, args.Length > 3 ? args[3] : "SAMINC", args.Length > 4 ? args[4] : "SAMSYS", args.Length > 5 ? args[5] : "PLAINDB");
            return 0;
        }

        /// <summary>
        /// Creates the company, system and plain databases on the server of the given master
        /// connection; a database that already exists is kept as it is, and a null name is skipped.
        /// </summary>
        public static void Create(string masterConnectionString, string companyDb, string systemDb, string plainDb)
        {
            var builders = new (string Db, Action<SqlConnection> Fill)[] { (companyDb, FillCompany), (systemDb, FillSystem), (plainDb, FillPlain) };
            foreach (var (db, fill) in builders.Where(x => x.Db != null))
            {
                using (var master = new SqlConnection(masterConnectionString))
                {
                    master.Open();
                    if (master.GetSchema(SqlClientMetaDataCollectionNames.Databases).Rows.Cast<DataRow>().Any(r => string.Equals(r[0].ToString(), db, StringComparison.OrdinalIgnoreCase)))
                    {
                        Console.WriteLine($"{db}: exists, kept");
                        continue;
                    }
                    Exec(master, $"CREATE DATABASE [{db.Replace("]", "]]")}]");
                }
                using (var conn = new SqlConnection(new SqlConnectionStringBuilder(masterConnectionString) { InitialCatalog = db }.ConnectionString))
                {
                    conn.Open();
                    fill(conn);
                }
                Console.WriteLine($"{db}: created");
            }
        }

        static void FillCompany(SqlConnection conn)
        {
            Datadict.CreateDATADICT(conn);
            Datadict.CreateCSAPP(conn);
            var csapp = Datadict.GetTableDefinitions(conn).Single(t => t.tableName == "CSAPP");
            // Active applications are the SEQUENCE '00' rows whose SELECTOR is their PGMID.
            foreach (var app in new[] { "CS", "AR", "GL", "PM", "XQ" })
                Row(conn, csapp, app, "00", app, "71A", 1);
            Row(conn, csapp, "AR", "01", "AR", "70A", 1);

            Row(conn, Make(conn, "CSCOM", 1, "ORGID c6, AUDIT, CONAME c60, HOMECUR c3, PERDFSC s"), OrgId, "Sample Company Inc.", "USD", 12);

            var optfh = Make(conn, "CSOPTFH", 1, "OPTFIELD c12, AUDIT, FDESC c60, TYPE s, LENGTH s, DECIMALS s, ALLOWNULL s, VALIDATE s, VALUES i");
            var optfd = Make(conn, "CSOPTFD", 2, "OPTFIELD c12, VALUE c60, AUDIT, TYPE s, LENGTH s, DECIMALS s, VDESC c60, SORTEDVAL c60");
            foreach (var f in Fields)
            {
                Row(conn, optfh, f.Name, f.Desc, f.Type, f.Length, f.Decimals, f.AllowNull, f.Validate, f.Values.Length);
                foreach (var v in f.Values.Select(x => x.Split('=')))
                    Row(conn, optfd, f.Name, v[0], f.Type, f.Length, f.Decimals, v[1], v[0]);
            }

            // Per module: its setup header (one row per location, counting its fields) and detail.
            Setup(conn, "AR", (1, new[] { "REGION", "NOTES", "STARTDATE", "STARTTIME", "QUANTITY", "PRIORITY", "APPROVED", "BUDGET" }));
            Setup(conn, "GL", (1, new[] { "REGION", "APPROVED" }), (2, new[] { "REGION" }));
            Setup(conn, "PM", (1, new[] { "REGION", "BUDGET" }), (2, new[] { "REGION", "STARTDATE" }), (3, new[] { "REGION", "PRIORITY" }));
            Setup(conn, "XQ", (1, new[] { "REGION", "QUANTITY", "BUDGET" }));

            // AR: customers (the default insert). C300's count is stale (it has no values).
            var arcus = Make(conn, "ARCUS", 1, "IDCUST c12, AUDIT, NAMECUST c60, VALUES i");
            Row(conn, arcus, "C100", "North Coast Traders", 2);
            Row(conn, arcus, "C200", "Hill and Dale Supplies", 1);
            Row(conn, arcus, "C300", "Riverside Foods", 1);
            var arcuso = OptTable(conn, "ARCUSO", 1, "IDCUST c12", ", SWSET s");
            Opt(conn, arcuso, new object[] { "C100" }, "REGION", "EAST", 1);
            Opt(conn, arcuso, new object[] { "C100" }, "BUDGET", "1500.5", 1);
            Opt(conn, arcuso, new object[] { "C200" }, "REGION", "WEST", 1);
            // Names an optional field but with a longer OPTFIELD, so it is no optional-field table.
            Row(conn, Make(conn, "ARSELOF", 2, "SELID c8, OPTFIELD c16, AUDIT, VALUE c60, TYPE s, LENGTH s, DECIMALS s"), "DEFAULT", "REGION", "EAST", 1, 10, 0);

            // GL: accounts (GLAMFTO, with the setup's flags) and posted transactions (GLPOSTO,
            // whose parent keeps no count).
            var glamf = Make(conn, "GLAMF", 1, "ACCTID c45, AUDIT, ACCTDESC c60, VALUES i");
            Row(conn, glamf, "1000", "Cash", 1);
            Row(conn, glamf, "4000", "Sales", 0);
            Row(conn, glamf, "6000", "Office expenses", 0);
            Opt(conn, OptTable(conn, "GLAMFTO", 1, "ACCTID c45", ", INITFLAG s, SWREQUIRED s, SWSET s"), new object[] { "1000" }, "REGION", "EAST", 1, 0, 1);
            const string glpostKey = "ACCTID c45, FISCALYR c4, FISCALPERD c2, JRNLSEQ i";
            var glpost = Make(conn, "GLPOST", 4, glpostKey + ", AUDIT, JRNLDESC c60, TRANSAMT n10.3");
            Row(conn, glpost, "1000", "2024", "01", 1, "Cash sale", 250m);
            Row(conn, glpost, "4000", "2024", "01", 1, "Cash sale", -250m);
            Row(conn, glpost, "1000", "2024", "02", 2, "Stationery", -80m);
            Row(conn, glpost, "6000", "2024", "02", 2, "Stationery", 80m);
            Opt(conn, OptTable(conn, "GLPOSTO", 4, glpostKey, ""), new object[] { "1000", "2024", "01", 1 }, "REGION", "EAST");

            // PM: contracts, their projects and the projects' categories.
            var pmconts = Make(conn, "PMCONTS", 1, "CTUNIQ n10, AUDIT, CONTRACT c16, CTDESC c60, VALUES i");
            Row(conn, pmconts, 1, "C-100", "Warehouse fit-out", 1);
            Row(conn, pmconts, 2, "C-200", "Office move", 0);
            var pmprojs = Make(conn, "PMPROJS", 2, "CTUNIQ n10, PLINENUM i, AUDIT, CONTRACT c16, PROJECT c16, VALUES i");
            Row(conn, pmprojs, 1, 1, "C-100", "P-SHELVES", 1);
            Row(conn, pmprojs, 1, 2, "C-100", "P-LIGHTING", 0);
            Row(conn, pmprojs, 2, 1, "C-200", "P-PACKING", 0);
            var pmcatgt = Make(conn, "PMCATGT", 3, "CTUNIQ n10, PLINENUM i, CLINENUM i, AUDIT, CONTRACT c16, PROJECT c16, CATEGORY c16, VALUES i");
            Row(conn, pmcatgt, 1, 1, 1, "C-100", "P-SHELVES", "LABOUR", 1);
            Row(conn, pmcatgt, 1, 1, 2, "C-100", "P-SHELVES", "MATERIAL", 0);
            Row(conn, pmcatgt, 2, 1, 1, "C-200", "P-PACKING", "LABOUR", 0);
            Opt(conn, OptTable(conn, "PMCONO", 1, "CTUNIQ n10", ", CONTRACT c16, SWSET s"), new object[] { 1 }, "REGION", "EAST", "C-100", 1);
            Opt(conn, OptTable(conn, "PMPROJSO", 2, "CTUNIQ n10, PLINENUM i", ", CONTRACT c16, PROJECT c16, SWSET s"), new object[] { 1, 1 }, "REGION", "NORTHEAST", "C-100", "P-SHELVES", 1);
            Opt(conn, OptTable(conn, "PMCATGTO", 3, "CTUNIQ n10, PLINENUM i, CLINENUM i", ", CONTRACT c16, PROJECT c16, CATEGORY c16, SWSET s"), new object[] { 1, 1, 1 }, "PRIORITY", "2", "C-100", "P-SHELVES", "LABOUR", 1);

            // XQ: documents, whose value table also keeps the sorted value.
            var xqdoc = Make(conn, "XQDOC", 1, "DOCID c16, AUDIT, DOCDESC c60, VALUES i");
            Row(conn, xqdoc, "D-1", "Price list", 1);
            Row(conn, xqdoc, "D-2", "Catalogue", 0);
            Opt(conn, OptTable(conn, "XQDOCO", 1, "DOCID c16", ", SWSET s, SORTEDVAL c60"), new object[] { "D-1" }, "REGION", "WEST", 1, "WEST");
        }

        static void FillSystem(SqlConnection conn)
        {
            Datadict.CreateDATADICT(conn);
            Row(conn, Make(conn, "CSSEC", 1, "USERID c8, AUDIT, USERNAME c60"), "ADMIN", "System administrator");
        }

        static void FillPlain(SqlConnection conn)
        {
            Exec(conn, "CREATE TABLE [ITEMS] ([ITEMNO] [char](16) NOT NULL, [DESCRIPTION] [char](60) NOT NULL, PRIMARY KEY CLUSTERED ([ITEMNO] ASC))");
            Exec(conn, "INSERT INTO [ITEMS] VALUES (@p0, @p1)", "A-100", "Plain item");
        }

        static void Setup(SqlConnection conn, string app, params (int Location, string[] Fields)[] locations)
        {
            var ofh = Make(conn, app + "OFH", 1, "LOCATION s, AUDIT, VALUES i");
            var ofd = Make(conn, app + "OFD", 2, "LOCATION s, OPTFIELD c12, AUDIT, DEFVAL c60, TYPE s, LENGTH s, DECIMALS s, ALLOWNULL s, VALIDATE s, INITFLAG s, SWREQUIRED s");
            foreach (var (location, names) in locations)
            {
                Row(conn, ofh, location, names.Length);
                foreach (var f in Fields.Where(x => names.Contains(x.Name)))
                    // REGION is inserted automatically and defaults to EAST; APPROVED is required.
                    Row(conn, ofd, location, f.Name, f.Name == "REGION" ? "EAST" : "", f.Type, f.Length, f.Decimals, f.AllowNull, f.Validate, f.Name == "REGION" ? 1 : 0, f.Name == "APPROVED" ? 1 : 0);
            }
        }

        /// <summary>
        /// An optional-field value table: the parent's key fields first, at the same positions as
        /// in the parent, then OPTFIELD (the key is both) and the columns that follow.
        /// </summary>
        static DCTTABLE OptTable(SqlConnection conn, string name, int parentKeyFields, string parentKey, string extra)
            => Make(conn, name, parentKeyFields + 1, parentKey + ", " + OptCols + extra);

        static void Opt(SqlConnection conn, DCTTABLE t, object[] key, string field, string value, params object[] extra)
        {
            var f = Fields.Single(x => x.Name == field);
            Row(conn, t, key.Concat(new object[] { field, value, f.Type, f.Length, f.Decimals, f.AllowNull, f.Validate }).Concat(extra).ToArray());
        }

        /// <summary>
        /// Builds a table from "NAME type, ..." (cN char, d date, t time, nN[.D] decimal, s int16,
        /// i int32; AUDIT is the four audit stamp fields), keyed on its first keyFields fields, and
        /// creates it with its DATADICT entry.
        /// </summary>
        static DCTTABLE Make(SqlConnection conn, string name, int keyFields, string spec)
        {
            var fields = new List<DCTFIELD>();
            ushort offset = 0;
            foreach (var p in spec.Replace("AUDIT", "AUDTDATE d, AUDTTIME t, AUDTUSER c8, AUDTORG c6").Split(',').Select(x => x.Trim().Split(' ')))
            {
                string[] size = p[1].Substring(1).Split('.');
                var f = new DCTFIELD { fieldName = p[0], offset = offset };
                switch (p[1][0])
                {
                    case 'c': f.type = DCTFIELD.FIELD_TYPE_CHAR; f.length = ushort.Parse(size[0]); break;
                    case 'd': f.type = DCTFIELD.FIELD_TYPE_DATE; f.length = 5; break;
                    case 't': f.type = DCTFIELD.FIELD_TYPE_TIME; f.length = 5; break;
                    case 'n': f.type = DCTFIELD.FIELD_TYPE_DECIMAL; f.length = ushort.Parse(size[0]); f.numDecimals = size.Length > 1 ? ushort.Parse(size[1]) : (ushort)0; break;
                    case 's': f.type = DCTFIELD.FIELD_TYPE_INT16; f.length = 2; break;
                    case 'i': f.type = DCTFIELD.FIELD_TYPE_INT32; f.length = 4; break;
                }
                offset += f.length;
                fields.Add(f);
            }
            var t = new DCTTABLE
            {
                tableName = name, reclen = offset, numFields = (ushort)fields.Count, numKeys = 1,
                flgs = DCTTABLE.AUDIT_STAMP_FLAG, firstAuditFld = (ushort)fields.FindIndex(f => f.fieldName == "AUDTDATE"),
                fields = fields.ToArray(),
                keys = new[] { new DCTKEY { flgs = 0, numSegments = (ushort)keyFields, segments = Enumerable.Range(0, keyFields).Select(i => (ushort)i).ToArray() } },
            };
            Datadict.CreateTable(conn, t);
            return t;
        }

        /// <summary>
        /// Inserts one row; values are given without the audit stamp, which is filled in here.
        /// </summary>
        static void Row(SqlConnection conn, DCTTABLE t, params object[] values)
        {
            var all = values.ToList();
            all.InsertRange(t.firstAuditFld, new object[] { 20240115, 12000000, "ADMIN", OrgId });
            Exec(conn, $"INSERT INTO [{t.tableName}] VALUES ({string.Join(", ", all.Select((v, i) => "@p" + i))})",
                all.Select((v, i) => t.fields[i].type == DCTFIELD.FIELD_TYPE_CHAR ? Convert.ToString(v)
                    : t.fields[i].type == DCTFIELD.FIELD_TYPE_INT16 ? Convert.ToInt16(v)
                    : t.fields[i].type == DCTFIELD.FIELD_TYPE_INT32 ? Convert.ToInt32(v)
                    : (object)Convert.ToDecimal(v)).ToArray());
        }

        static void Exec(SqlConnection conn, string sql, params object[] values)
        {
            var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            cmd.ExecuteNonQuery();
        }
    }
}

// Stands in for Microsoft SQL Server: turns the T-SQL forms this project sends into SQLite SQL, runs
// them on the session's database file, and types the results as SQL Server would.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

partial class Session
{
    Db db;

    void Open(string name)
    {
        var next = new Db(srv, srv.Find(name) ?? throw new SqlError(911, $"Database '{name}' does not exist. Make sure that the name is entered correctly."));
        db?.Dispose();
        db = next;
    }

    /// <summary>Runs each statement of a batch (or of sp_executesql) and writes its results and DONE tokens.</summary>
    void Batch(W w, string sql, Dictionary<string, object> prms, bool rpc)
    {
        int lastDone = -1, status = 0;
        foreach (var (stmt, text) in Tsql.Split(sql))
        {
            Console.WriteLine($"#{spid} [{db.Name}] {text}");
            try
            {
                var part = new W(); // the statement's tokens, kept only when it succeeds
                var res = Exec(part, stmt, prms);
                if (res.Cols != null)
                {
                    ColMetadata(part, res.Cols);
                    foreach (var row in res.Rows) Row(part, res.Cols, row);
                }
                lastDone = w.Length + part.Length + 1;
                Done(part, rpc ? (byte)0xFF : (byte)0xFD, 0x01 | (res.Count >= 0 ? 0x10 : 0), res.Cmd, Math.Max(0, res.Count));
                w.B(part.Bytes);
            }
            catch (Exception e) when (e is SqlError or FormatException or InvalidCastException or OverflowException or SqliteException)
            {
                Error(w, e as SqlError ?? new SqlError(50000, e.Message));
                lastDone = w.Length + 1;
                Done(w, rpc ? (byte)0xFF : (byte)0xFD, 0x03, 0, 0);
                status = 0x02;
                break;
            }
        }
        if (rpc)
        {
            w.U8(0x79).I32(status == 0 ? 0 : -6); // RETURNSTATUS
            Done(w, 0xFE, status, 0, 0);
        }
        else if (lastDone < 0) Done(w, 0xFD, 0, 0, 0);
        else w.Patch(lastDone, status | (w.Bytes[lastDone] & 0x10)); // the last DONE ends the batch
    }

    /// <summary>One T-SQL statement: the forms that need more than a translation are handled here.</summary>
    Result Exec(W w, List<Tok> t, Dictionary<string, object> prms)
    {
        if (t.Count == 2 && t[0].Is("USE"))
        {
            string old = db.Name;
            Open(Tsql.Name(t[1]));
            EnvChange(w, 1, Bv(db.Name), Bv(old));
            return new Result();
        }
        if (t.Count == 3 && t[0].Is("CREATE") && t[1].Is("DATABASE"))
        {
            srv.Create(Tsql.Name(t[2]));
            return new Result();
        }
        // Any statement with a token containing sysdatabases gets this fixed database list
        // whatever the rest of its text says, unlike SQL Server, which runs the query as written.
        if (t.Any(x => x.S.Contains("sysdatabases", StringComparison.OrdinalIgnoreCase))) return SysDatabases(prms);
        return db.Exec(Tsql.Translate(t), prms);
    }

    /// <summary>The sysdatabases query of GetSchema(Databases), plain or in its IF OBJECT_ID ... EXEC sp_executesql form.</summary>
    Result SysDatabases(Dictionary<string, object> prms)
    {
        object want = null;
        prms?.TryGetValue("@Name", out want);
        var res = new Result { Cols = new List<Col> { Col.Of("database_name", "nvarchar(128)"), Col.Of("dbid", "smallint"), Col.Of("create_date", "datetime") }, Cmd = 0xC1 };
        var names = srv.Names();
        for (int i = 0; i < names.Count; i++)
            if (want == null || names[i].Equals((string)want, StringComparison.OrdinalIgnoreCase))
                res.Rows.Add(new object[] { names[i], i == 0 ? 1 : i + 4, File.GetCreationTime(srv.PathOf(names[i])) });
        res.Count = res.Rows.Count;
        return res;
    }
}

class Result
{
    public List<Col> Cols;
    public List<object[]> Rows = new();
    public int Count = -1; // -1: no row count (DDL)
    public int Cmd;
}

/// <summary>A result column and its TDS type, from the column's declared T-SQL type or from its values.</summary>
class Col
{
    public string Name, Table, Decl;
    public byte Type, Prec, Scale;
    public int Len;

    public static Col Of(string name, string decl, IEnumerable<object> values = null, string table = null)
    {
        var c = new Col { Name = name, Table = table, Decl = decl };
        var m = Regex.Match((decl ?? "").ToLowerInvariant(), @"^\s*(\w+)\s*(?:\(\s*(\w+)\s*(?:,\s*(\d+)\s*)?\))?");
        string type = m.Groups[1].Value;
        int.TryParse(m.Groups[2].Value, out int n);
        int.TryParse(m.Groups[3].Value, out int s);
        // Unlike SQL Server, which types an expression column from the expression itself, the stub
        // types it from the rows returned. For example, all values as longs within int range give
        // int, and no non-null values give nvarchar.
        if (type == "")
        {   // an expression: typed by its values
            var vals = (values ?? Enumerable.Empty<object>()).Where(v => v != null).ToList();
            type = vals.Count > 0 && vals.All(v => v is long l && l >= int.MinValue && l <= int.MaxValue) ? "int"
                 : vals.Count > 0 && vals.All(v => v is long) ? "bigint"
                 : vals.Count > 0 && vals.All(v => v is long or double) ? "float"
                 : vals.Any(v => v is byte[]) ? "varbinary" : "nvarchar";
            c.Decl = type;
            n = 0;
        }
        (c.Type, c.Len) = type switch
        {
            "tinyint" => ((byte)0x26, 1), "smallint" => ((byte)0x26, 2), "int" or "integer" => ((byte)0x26, 4), "bigint" => ((byte)0x26, 8),
            "bit" => ((byte)0x68, 1), "float" or "real" or "double" => ((byte)0x6D, 8), "datetime" => ((byte)0x6F, 8),
            "decimal" or "numeric" => ((byte)0x6A, 17),
            "char" => ((byte)0xAF, n > 0 ? n : 1), "varchar" => ((byte)0xA7, n > 0 ? n : 8000),
            "binary" => ((byte)0xAD, n > 0 ? n : 1), "varbinary" => ((byte)0xA5, n > 0 ? n : 8000),
            "image" => ((byte)0x22, 0),
            _ => ((byte)0xE7, n > 0 && n <= 4000 ? n * 2 : 8000), // nchar, nvarchar, text
        };
        if (c.Type == 0x6A) { c.Prec = (byte)(n > 0 ? n : 18); c.Scale = (byte)s; }
        return c;
    }
}

/// <summary>The session's open SQLite database: collation, T-SQL functions, and statement execution.</summary>
class Db : IDisposable
{
    public readonly string Name;
    readonly SqliteConnection conn;
    sqlite3 H => conn.Handle;

    public Db(Server srv, string name)
    {
        Name = name;
        conn = new SqliteConnection($"Data Source={srv.PathOf(name)};Pooling=False;Mode=ReadWrite");
        conn.Open();
        raw.sqlite3_busy_timeout(H, 60000);
        // the server collation: case-insensitive, trailing spaces ignored (char(n) comparisons)
        conn.CreateCollation("CI_AS", (a, b) => string.Compare(a.TrimEnd(' '), b.TrimEnd(' '), StringComparison.OrdinalIgnoreCase));
        // A negative length gives an empty string here, while SQL Server's LEFT raises an invalid
        // length error.
        conn.CreateFunction("tsql_left", (object s, long n) => s == null ? null : (object)(s.ToString().Length <= n ? s.ToString() : s.ToString().Substring(0, (int)Math.Max(0, n))));
        conn.CreateFunction("db_name", () => Name);
        // Only the Collation property is answered, and any other property gives null, unlike SQL
        // Server, which returns values for many properties.
        conn.CreateFunction("databasepropertyex", (object db, object prop) =>
            "Collation".Equals(prop as string, StringComparison.OrdinalIgnoreCase) && db is string d && srv.Find(d) != null ? Server.Collation : null);
        // Only CodePage of the server collation is answered; SQL Server also knows other
        // collations and properties.
        conn.CreateFunction("collationproperty", (object coll, object prop) =>
            Server.Collation.Equals(coll as string, StringComparison.OrdinalIgnoreCase) && "CodePage".Equals(prop as string, StringComparison.OrdinalIgnoreCase) ? Server.CodePage : (object)null);
    }

    public bool AutoCommit => raw.sqlite3_get_autocommit(H) != 0;

    public void Dispose() => conn.Dispose();

    public void Run(string sql) => Exec(new Tsql.Sqlite(sql), null);

    public Result Exec(Tsql.Sqlite s, Dictionary<string, object> prms)
    {
        if (s.SelectInto != null) return SelectInto(s, prms);
        var res = new Result();
        if (raw.sqlite3_prepare_v2(H, s.Sql, out sqlite3_stmt st) != raw.SQLITE_OK) throw Fail(s.Sql);
        using (st)
        {
            for (int i = 1; i <= raw.sqlite3_bind_parameter_count(st); i++)
            {
                object v = null;
                prms?.TryGetValue(raw.sqlite3_bind_parameter_name(st, i).utf8_to_string() ?? "", out v);
                Bind(st, i, v);
            }
            int n = raw.sqlite3_column_count(st), rc;
            while ((rc = raw.sqlite3_step(st)) == raw.SQLITE_ROW)
            {
                var row = new object[n];
                for (int c = 0; c < n; c++)
                    row[c] = raw.sqlite3_column_type(st, c) switch
                    {
                        raw.SQLITE_INTEGER => raw.sqlite3_column_int64(st, c),
                        raw.SQLITE_FLOAT => raw.sqlite3_column_double(st, c),
                        raw.SQLITE_TEXT => raw.sqlite3_column_text(st, c).utf8_to_string(),
                        raw.SQLITE_BLOB => raw.sqlite3_column_blob(st, c).ToArray(),
                        _ => null,
                    };
                res.Rows.Add(row);
            }
            if (rc != raw.SQLITE_DONE) throw Fail(s.Sql);
            if (n > 0)
            {
                res.Cols = new List<Col>();
                for (int c = 0; c < n; c++)
                {
                    string name = raw.sqlite3_column_name(st, c).utf8_to_string();
                    // an unnamed expression has no column name in SQL Server
                    if (raw.sqlite3_column_origin_name(st, c).utf8_to_string() == null && !Regex.IsMatch(name, @"^\w+$")) name = "";
                    res.Cols.Add(Col.Of(name, raw.sqlite3_column_decltype(st, c).utf8_to_string(), res.Rows.Select(r => r[c]), raw.sqlite3_column_table_name(st, c).utf8_to_string()));
                }
                res.Count = res.Rows.Count;
                res.Cmd = 0xC1;
            }
            else if (s.Verb is "INSERT" or "UPDATE" or "DELETE")
            {
                res.Count = raw.sqlite3_changes(H);
                res.Cmd = s.Verb == "INSERT" ? 0xC3 : s.Verb == "UPDATE" ? 0xC5 : 0xC4;
            }
        }
        return res;
    }

    /// <summary>select ... into [table] from ...: creates the table with the selected columns' types and copies the rows.</summary>
    Result SelectInto(Tsql.Sqlite s, Dictionary<string, object> prms)
    {
        var sel = Exec(new Tsql.Sqlite(s.Sql), prms);
        string cols = string.Join(", ", sel.Cols.Select(c => Tsql.Br(c.Name) + " " + c.Decl + (c.Type is 0xAF or 0xA7 or 0xE7 ? " COLLATE CI_AS" : "")));
        string table = Tsql.Br(s.SelectInto);
        Run($"CREATE {(s.SelectInto.StartsWith('#') ? "TEMP " : "")}TABLE {table} ({cols})");
        string insert = $"INSERT INTO {table} VALUES ({string.Join(", ", sel.Cols.Select(_ => "?"))})";
        foreach (var row in sel.Rows)
        {
            if (raw.sqlite3_prepare_v2(H, insert, out sqlite3_stmt st) != raw.SQLITE_OK) throw Fail(insert);
            using (st)
            {
                for (int i = 0; i < row.Length; i++) Bind(st, i + 1, row[i]);
                if (raw.sqlite3_step(st) != raw.SQLITE_DONE) throw Fail(insert);
            }
        }
        return new Result { Count = sel.Rows.Count, Cmd = 0xC3 };
    }

    static void Bind(sqlite3_stmt st, int i, object v)
    {
        switch (v)
        {
            case null: raw.sqlite3_bind_null(st, i); break;
            case string s: raw.sqlite3_bind_text(st, i, s); break;
            case byte[] b when b.Length == 0: raw.sqlite3_bind_zeroblob(st, i, 0); break;
            case byte[] b: raw.sqlite3_bind_blob(st, i, b); break;
            case bool b: raw.sqlite3_bind_int64(st, i, b ? 1 : 0); break;
            case double or float: raw.sqlite3_bind_double(st, i, Convert.ToDouble(v)); break;
            // A whole decimal is bound as an integer and any other as a double, so fractional
            // values can lose precision, unlike SQL Server's exact decimal storage.
            case decimal d when d == decimal.Truncate(d) && Math.Abs(d) < long.MaxValue: raw.sqlite3_bind_int64(st, i, (long)d); break;
            case decimal d: raw.sqlite3_bind_double(st, i, (double)d); break;
            case DateTime t: raw.sqlite3_bind_text(st, i, t.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)); break;
            default: raw.sqlite3_bind_int64(st, i, Convert.ToInt64(v)); break;
        }
    }

    /// <summary>The SQLite error as the SQL Server error a caller would see.</summary>
    SqlError Fail(string sql)
    {
        string msg = raw.sqlite3_errmsg(H).utf8_to_string();
        Match m;
        if ((m = Regex.Match(msg, @"^table (\S+) already exists")).Success)
            return new SqlError(2714, $"There is already an object named '{m.Groups[1].Value.Trim('"', '[', ']')}' in the database.");
        if ((m = Regex.Match(msg, @"^no such table: (?:\w+\.)?(.+)")).Success) return new SqlError(208, $"Invalid object name '{m.Groups[1].Value}'.");
        if ((m = Regex.Match(msg, @"^no such column: (.+)")).Success) return new SqlError(207, $"Invalid column name '{m.Groups[1].Value}'.");
        // Both unique indexes and keys are reported as 2627, while SQL Server reports a unique
        // index violation as 2601.
        if (msg.StartsWith("UNIQUE constraint failed")) return new SqlError(2627, $"Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key ({msg}).", 14);
        // Every failed CHECK, including one written in the CREATE TABLE, is reported as
        // truncation, while SQL Server reports a CHECK constraint violation as error 547.
        if (msg.StartsWith("CHECK constraint failed")) return new SqlError(8152, "String or binary data would be truncated.");
        if ((m = Regex.Match(msg, @"^NOT NULL constraint failed: (\w+)\.(\w+)")).Success)
            return new SqlError(515, $"Cannot insert the value NULL into column '{m.Groups[2].Value}', table '{m.Groups[1].Value}'; column does not allow nulls. INSERT fails.");
        if (msg.StartsWith("index ") && msg.EndsWith("already exists")) return new SqlError(1913, $"The operation failed because an index or statistics with that name already exists ({msg}).");
        // Any SQLite error not matched above is reported as a syntax error, number 102, with the
        // SQLite message and statement, whatever its real cause.
        return new SqlError(102, $"{msg} (SQLite: {sql})", 15);
    }
}

readonly record struct Tok(char K, string S) // K: w word, i [identifier], s 'string', n number, p punctuation, r raw SQLite text
{
    public bool Is(string word) => (K == 'w' || K == 'i') && Tsql.Name(this).Equals(word, StringComparison.OrdinalIgnoreCase);
    public bool P(string p) => K == 'p' && S == p;
}

/// <summary>T-SQL to SQLite, for the forms the project writes.</summary>
static class Tsql
{
    public record Sqlite(string Sql, string SelectInto = null)
    {
        public string Verb => Regex.Match(Sql, @"^\s*(\w+)").Groups[1].Value.ToUpperInvariant();
    }

    public static string Name(Tok t) => t.K == 'i' ? t.S.Substring(1, t.S.Length - 2).Replace(t.S[0] == '[' ? "]]" : "\"\"", t.S[0] == '[' ? "]" : "\"") : t.S;
    public static string Br(string name) => "[" + name.Replace("]", "]]") + "]";
    static string Join(IEnumerable<Tok> t) => string.Join(" ", t.Select(x => x.S));

    /// <summary>Tokens of each statement (split at ';'), without whitespace and comments; N'..' becomes '..'.</summary>
    public static IEnumerable<(List<Tok> Toks, string Text)> Split(string s)
    {
        var all = new List<Tok>();
        var at = new List<(int, int)>(); // each token's place in s
        int i = 0;
        char At(int k) => k < s.Length ? s[k] : '\0';
        while (i < s.Length)
        {
            char c = s[i];
            int st = i;
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && At(i + 1) == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
            if (c == '/' && At(i + 1) == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? s.Length : e + 2; continue; }
            if ((c == 'N' || c == 'n') && At(i + 1) == '\'') { st = ++i; c = '\''; }
            if (c == '\'' || c == '[' || c == '"')
            {
                char q = c == '[' ? ']' : c;
                for (i++; i < s.Length && !(s[i] == q && At(i + 1) != q); i += s[i] == q ? 2 : 1) { }
                i = Math.Min(i + 1, s.Length);
                all.Add(new Tok(c == '\'' ? 's' : 'i', s[st..i])); at.Add((st, i));
            }
            else if (char.IsLetter(c) || c is '_' or '@' or '#')
            {
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '@' or '#' or '$')) i++;
                all.Add(new Tok('w', s[st..i])); at.Add((st, i));
            }
            else if (char.IsDigit(c) || (c == '.' && char.IsDigit(At(i + 1))))
            {
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '.')) i++;
                all.Add(new Tok('n', s[st..i])); at.Add((st, i));
            }
            else
            {
                string two = s.Substring(i, Math.Min(2, s.Length - i));
                i += two is "<>" or ">=" or "<=" or "!=" or "||" ? 2 : 1;
                all.Add(new Tok('p', s[st..i])); at.Add((st, i));
            }
        }
        all.Add(new Tok('p', ";"));
        var stmt = new List<Tok>();
        for (int k = 0, first = 0; k < all.Count; k++)
            if (!all[k].P(";")) { if (stmt.Count == 0) first = k; stmt.Add(all[k]); }
            else if (stmt.Count > 0) { yield return (stmt, s[at[first].Item1..at[k - 1].Item2]); stmt = new List<Tok>(); }
    }

    public static Sqlite Translate(List<Tok> src)
    {
        var t = new List<Tok>();
        for (int i = 0; i < src.Count; i++)
        {
            Tok x = src[i];
            bool Next(int k, string p) => i + k < src.Count && (src[i + k].P(p) || (p.Length > 1 && src[i + k].Is(p)));
            if (x.Is("WITH") && Next(1, "(") && Next(2, "NOLOCK") && Next(3, ")")) { i += 3; continue; } // table hint
            if (x.Is("dbo") && Next(1, ".") && !(i > 0 && src[i - 1].P("."))) { i++; continue; }  // [dbo]. prefix
            if (x.K == 'w' && (x.Is("CLUSTERED") || x.Is("NONCLUSTERED"))) continue;
            if (x.K == 'w' && x.S.StartsWith('#')) x = new Tok('i', Br(x.S));                      // bare #temp
            if (x.Is("LEFT") && Next(1, "(")) x = new Tok('w', "tsql_left");
            if (x.Is("INFORMATION_SCHEMA") && Next(1, ".") && Next(2, "TABLES"))
            {
                x = new Tok('r', "(select name collate CI_AS as TABLE_NAME, 'BASE TABLE' as TABLE_TYPE, 'dbo' as TABLE_SCHEMA, db_name() as TABLE_CATALOG " +
                    "from main.sqlite_master where type = 'table' and name not like 'sqlite~_%' escape '~') as TABLES");
                i += 2;
            }
            t.Add(x);
        }
        // IF OBJECT_ID(name, 'U') IS NOT NULL DROP TABLE x  (the name given is the table dropped)
        if (t[0].Is("IF") && t.Count > 2 && t[1].Is("OBJECT_ID"))
        {
            int d = t.FindIndex(x => x.Is("DROP"));
            if (d > 3 && d + 2 < t.Count && t[d - 1].Is("NULL") && t[d - 2].Is("NOT") && t[d - 3].Is("IS") && t[d + 1].Is("TABLE"))
                return new Sqlite("DROP TABLE IF EXISTS " + Join(t.Skip(d + 2)));
        }
        if (t[0].Is("CREATE") && t.Count > 3 && t[1].Is("TABLE")) return new Sqlite(CreateTable(t));
        // index names are per table in SQL Server, per database in SQLite
        int ix = t.FindIndex(x => x.Is("INDEX"));
        // The index is renamed to table_index, so the stored index name differs from the one SQL
        // Server would keep.
        if (t[0].Is("CREATE") && ix > 0 && ix <= 2 && t.Count > ix + 3 && t[ix + 2].Is("ON"))
            t[ix + 1] = new Tok('i', Br(Name(t[ix + 3]) + "_" + Name(t[ix + 1])));
        // select ... into [table] from ...
        if (t[0].Is("SELECT"))
        {
            int depth = 0;
            for (int i = 0; i < t.Count - 1; i++)
            {
                depth += t[i].P("(") ? 1 : t[i].P(")") ? -1 : 0;
                if (depth == 0 && t[i].Is("INTO") && t[i].K == 'w')
                    return new Sqlite(Join(t.Take(i).Concat(t.Skip(i + 2))), Name(t[i + 1]));
            }
        }
        return new Sqlite(Join(t));
    }

    /// <summary>CREATE TABLE: the T-SQL type stays as the declared type (it types the results); character
    /// columns get the server collation and, like binary(n), a length check.</summary>
    static string CreateTable(List<Tok> t)
    {
        int open = t.FindIndex(x => x.P("("));
        var items = new List<List<Tok>> { new() };
        int depth = 0, close = open + 1;
        for (; close < t.Count; close++)
        {
            depth += t[close].P("(") ? 1 : t[close].P(")") ? -1 : 0;
            if (depth < 0) break;
            if (depth == 0 && t[close].P(",")) items.Add(new List<Tok>()); else items[^1].Add(t[close]);
        }
        var defs = new List<string>();
        foreach (var it in items.Where(x => x.Count > 0))
        {
            if (it[0].K == 'w' && (it[0].Is("CONSTRAINT") || it[0].Is("PRIMARY") || it[0].Is("UNIQUE") || it[0].Is("CHECK") || it[0].Is("FOREIGN")))
            {
                defs.Add(Join(it));
                continue;
            }
            string col = Br(Name(it[0])), type = Name(it[1]).ToLowerInvariant(), args = "";
            int j = 2;
            if (j < it.Count && it[j].P("(")) { for (; !it[j].P(")"); j++) args += it[j].S; args += ")"; j++; }
            int.TryParse(args.Trim('(', ')').Split(',')[0], out int n);
            string extra = type is "char" or "varchar" or "nchar" or "nvarchar" ? " COLLATE CI_AS" + (n > 0 ? $" CHECK(length(rtrim({col})) <= {n})" : "")
                         : type is "binary" or "varbinary" && n > 0 ? $" CHECK(length({col}) <= {n})" : "";
            defs.Add($"{col} {type}{args} {Join(it.Skip(j))}{extra}");
        }
        string name = Join(t.Skip(2).Take(open - 2));
        return $"CREATE {(Name(t[2]).StartsWith('#') ? "TEMP " : "")}TABLE {name} ({string.Join(", ", defs)}) {Join(t.Skip(close + 1))}";
    }
}

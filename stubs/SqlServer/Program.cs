// Stands in for Microsoft SQL Server: a small TDS 7.4 server that hands the SQL to SQLite, one
// SQLite file per database in a data folder. It answers what Mono's System.Data.SqlClient sends for
// this project's SQL, and no more. Start: SqlServer --data DIR [--port N] --login NAME --password PW
using System.Net;
using System.Net.Sockets;
using System.Text;

static class Program
{
    static int Main(string[] args)
    {
        string data = null, login = null, password = null;
        int port = 1433;
        for (int i = 0; i + 1 < args.Length; i += 2)
            switch (args[i])
            {
                case "--data": data = args[i + 1]; break;
                case "--port": port = int.Parse(args[i + 1]); break;
                case "--login": login = args[i + 1]; break;
                case "--password": password = args[i + 1]; break;
                default: data = null; i = args.Length; break;
            }
        if (data == null || login == null || password == null || args.Length % 2 != 0)
        {
            Console.Error.WriteLine("usage: SqlServer --data DIR [--port N] --login NAME --password PW");
            return 2;
        }
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        SQLitePCL.Batteries_V2.Init();
        var server = new Server(Path.GetFullPath(data), login, password);
        var tcp = new TcpListener(IPAddress.Loopback, port);
        tcp.Start();
        Browser(port);
        Console.WriteLine($"listening on 127.0.0.1:{port}, data in {server.Dir}");
        for (int id = 51; ; id++)
        {
            var client = tcp.AcceptTcpClient();
            int spid = id;
            new Thread(() => new Session(server, client, spid).Run()) { IsBackground = true }.Start();
        }
    }

    /// <summary>SQL Server Browser (SSRP) on UDP 1434: tells a browsing client the instance and its port.</summary>
    static void Browser(int port)
    {
        UdpClient udp;
        try { udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1434)); }
        catch (SocketException e)
        {
            Console.WriteLine($"warning: UDP 1434 is not free ({e.Message}); browsing will not find this server");
            return;
        }
        var text = Encoding.ASCII.GetBytes($"ServerName;{Environment.MachineName};InstanceName;MSSQLSERVER;IsClustered;No;Version;{Server.Version};tcp;{port};;");
        var answer = new byte[3 + text.Length];
        answer[0] = 0x05; // SVR_RESP
        answer[1] = (byte)text.Length; answer[2] = (byte)(text.Length >> 8);
        text.CopyTo(answer, 3);
        new Thread(() =>
        {
            while (true)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                byte[] req;
                try { req = udp.Receive(ref from); } catch (SocketException) { continue; }
                // CLNT_BCAST_EX and CLNT_UCAST_EX ask for every instance
                if (req.Length > 0 && (req[0] == 0x02 || req[0] == 0x03))
                    udp.Send(answer, answer.Length, from);
            }
        }) { IsBackground = true }.Start();
    }
}

/// <summary>An error as SQL Server reports it: number, severity class and message.</summary>
class SqlError : Exception
{
    public readonly int Number; public readonly byte Class;
    public SqlError(int number, string message, byte cls = 16) : base(message) { Number = number; Class = cls; }
}

/// <summary>Server-wide state: the data folder with one SQLite file per database, and the login.</summary>
class Server
{
    public const string Version = "16.0.1000.6", Collation = "SQL_Latin1_General_CP1_CI_AS";
    // SQL_Latin1_General_CP1_CI_AS in TDS: LCID 0x0409, case-insensitive flags, sort id 52 (code page 1252)
    public static readonly byte[] CollationBytes = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    public static readonly int CodePage = 1252;
    public readonly string Dir, Login, Password;

    public Server(string dir, string login, string password)
    {
        Dir = dir; Login = login; Password = password;
        Directory.CreateDirectory(dir);
        if (Find("master") == null) Create("master");
    }

    public string PathOf(string name) => Path.Combine(Dir, name + ".sqlite");

    /// <summary>The database's name as stored, matched ignoring case, or null.</summary>
    public string Find(string name) => Names().FirstOrDefault(n => n.Equals(name, StringComparison.OrdinalIgnoreCase));

    /// <summary>master first, then the others by name.</summary>
    public List<string> Names() => Directory.GetFiles(Dir, "*.sqlite").Select(Path.GetFileNameWithoutExtension)
        .OrderBy(n => n.Equals("master", StringComparison.OrdinalIgnoreCase) ? 0 : 1).ThenBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();

    public void Create(string name)
    {
        if (name.Length == 0 || name.Length > 128 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.StartsWith("."))
            throw new SqlError(102, $"Incorrect syntax near '{name}'.", 15);
        lock (this)
        {
            if (Find(name) != null)
                throw new SqlError(1801, $"Database '{name}' already exists. Choose a different database name.");
            using var conn = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={PathOf(name)};Pooling=False");
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "PRAGMA journal_mode=WAL";
            cmd.ExecuteNonQuery();
        }
    }
}

// Stand-in for the Jet 4.0 OLE DB provider (System.Data.OleDb), which Mono does not implement and
// which has no Jet engine on Linux. It is compiled into the program, so its classes win over
// System.Data.dll's of the same full name (warning CS0436) and the program's code runs unchanged.
// Each class hands on to SQLite through Mono.Data.Sqlite; the Jet SQL the program sends is turned
// into SQLite's on the way. Only the members the program calls are here.
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        internal SqliteConnection Inner;
        private readonly string file;

        static OleDbConnection()
        {
            SqliteFunction.RegisterFunction(typeof(JetCstr));
            SqliteFunction.RegisterFunction(typeof(JetInstr));
            SqliteFunction.RegisterFunction(typeof(JetDate));
        }

        // The Data Source names the database file; the provider and password are Jet's business.
        public OleDbConnection(string connectionString)
        {
            Match m = Regex.Match(connectionString, @"Data Source=([^;]*)", RegexOptions.IgnoreCase);
            file = m.Groups[1].Value.Trim();
        }

        public ConnectionState State
        {
            get { return Inner == null ? ConnectionState.Closed : Inner.State; }
        }

        // A missing database is created from Publications.sql in the same folder.
        public void Open()
        {
            bool create = !File.Exists(file);
            Inner = new SqliteConnection("Data Source=" + file);
            Inner.Open();
            if (create)
            {
                string schema = File.ReadAllText(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(file)), "Publications.sql"));
                using (SqliteCommand cmd = new SqliteCommand(schema, Inner)) { cmd.ExecuteNonQuery(); }
            }
        }

        public void Dispose()
        {
            if (Inner != null) { Inner.Dispose(); }
        }

        // Jet SQL to SQLite, leaving string literals as they are: "Select Top N ..." ends in
        // "LIMIT N", a + beside a string literal joins text (||), and [Table.Field] becomes
        // [Table].[Field]. Cstr and Instr are the functions registered above.
        internal static string Jet(string sql)
        {
            string limit = "";
            Match top = Regex.Match(sql, @"^\s*Select\s+Top\s+(\d+)\s+", RegexOptions.IgnoreCase);
            if (top.Success) { limit = " LIMIT " + top.Groups[1].Value; sql = "Select " + sql.Substring(top.Length); }
            StringBuilder sb = new StringBuilder();
            int i = 0;
            while (i < sql.Length)
            {
                int q = sql.IndexOf('\'', i);
                if (q < 0) { q = sql.Length; }
                string part = Regex.Replace(sql.Substring(i, q - i), @"\[(\w+)\.(\w+)\]", "[$1].[$2]");
                if (i > 0) { part = Regex.Replace(part, @"^(\s*)\+", "$1||"); }
                if (q < sql.Length) { part = Regex.Replace(part, @"\+(\s*)$", "||$1"); }
                sb.Append(part);
                if (q >= sql.Length) { break; }
                int end = q + 1;
                while (end < sql.Length && (sql[end] != '\'' || (end + 1 < sql.Length && sql[end + 1] == '\'')))
                {
                    end += sql[end] == '\'' ? 2 : 1;
                }
                sb.Append(sql, q, Math.Min(end + 1, sql.Length) - q);
                i = end + 1;
            }
            return sb.ToString() + limit;
        }
    }

    [SqliteFunction(Name = "Cstr", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal class JetCstr : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return args[0] == null || args[0] is DBNull ? null : Convert.ToString(args[0]);
        }
    }

    // Jet's Instr compares text without regard to case; SQLite's own instr does not.
    [SqliteFunction(Name = "Instr", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal class JetInstr : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] == null || args[0] is DBNull || args[1] == null || args[1] is DBNull) { return null; }
            return Convert.ToString(args[0]).IndexOf(Convert.ToString(args[1]), StringComparison.OrdinalIgnoreCase) + 1;
        }
    }

    // Jet orders Date/Time fields by time; here dates are text, so the date columns that the
    // program sorts on are declared COLLATE JetDate in Publications.sql.
    [SqliteFunction(Name = "JetDate", FuncType = FunctionType.Collation)]
    internal class JetDate : SqliteFunction
    {
        public override int Compare(string param1, string param2)
        {
            DateTime d1, d2;
            if (DateTime.TryParse(param1, out d1) && DateTime.TryParse(param2, out d2)) { return d1.CompareTo(d2); }
            return string.CompareOrdinal(param1, param2);
        }
    }

    public class OleDbCommand
    {
        internal SqliteCommand Inner;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            Inner = new SqliteCommand(OleDbConnection.Jet(cmdText), connection.Inner);
        }

        internal OleDbCommand(SqliteCommand inner) { Inner = inner; }

        public OleDbParameterCollection Parameters { get { return new OleDbParameterCollection(Inner.Parameters); } }

        public int ExecuteNonQuery() { return Inner.ExecuteNonQuery(); }

        public object ExecuteScalar() { return Inner.ExecuteScalar(); }
    }

    // OLE DB binds parameters to the ? marks by position, whatever their names.
    public class OleDbParameterCollection
    {
        private readonly SqliteParameterCollection inner;

        internal OleDbParameterCollection(SqliteParameterCollection inner) { this.inner = inner; }

        public void AddWithValue(string parameterName, object value)
        {
            SqliteParameter p = new SqliteParameter();
            p.Value = value;
            inner.Add(p);
        }
    }

    public class OleDbDataAdapter : IDisposable
    {
        internal SqliteDataAdapter Inner;

        public OleDbDataAdapter() { Inner = new SqliteDataAdapter(); }

        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            Inner = new SqliteDataAdapter(new SqliteCommand(OleDbConnection.Jet(selectCommandText), selectConnection.Inner));
        }

        public OleDbCommand InsertCommand { set { Inner.InsertCommand = value.Inner; } }

        public int Fill(DataSet dataSet) { return Inner.Fill(dataSet); }

        public int Update(DataSet dataSet) { return Inner.Update(dataSet); }

        public void Dispose() { Inner.Dispose(); }
    }

    public class OleDbCommandBuilder
    {
        private readonly SqliteCommandBuilder inner;

        public OleDbCommandBuilder(OleDbDataAdapter adapter) { inner = new SqliteCommandBuilder(adapter.Inner); }

        public string QuotePrefix { get { return inner.QuotePrefix; } set { inner.QuotePrefix = value; } }

        public string QuoteSuffix { get { return inner.QuoteSuffix; } set { inner.QuoteSuffix = value; } }

        public OleDbCommand GetInsertCommand() { return new OleDbCommand(inner.GetInsertCommand()); }
    }
}

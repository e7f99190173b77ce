// Stand-in for Mono.Data.Sqlite, which no registry serves: hands on to Microsoft.Data.Sqlite,
// turning Mono's "URI=file:PATH" connection string into "Data Source=PATH".
namespace Mono.Data.Sqlite
{
    public class SqliteConnection : Microsoft.Data.Sqlite.SqliteConnection
    {
        public SqliteConnection(string connectionString)
            : base(connectionString.StartsWith("URI=file:") ? "Data Source=" + connectionString.Substring("URI=file:".Length) : connectionString) { }
    }
}

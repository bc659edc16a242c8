using Microsoft.Data.Sqlite;

namespace CYBERO.ComCloud
{
    /// <summary>
    /// Lokale SQLite-Datenbankdatei des Service (nur wenn dem DbManager eine zugewiesen ist)
    /// </summary>
    public class DatabaseManager : BaseObject
    {
        public string FileName { get; private set; } = "";
        public SqliteConnection? Connection { get; private set; }

        /// <summary>
        /// Only stores the combined path; Open must be called afterwards to connect.
        /// </summary>
        public void Initialize(string aFileName, string aDirectory)
        {
            FileName = Path.Combine(aDirectory, aFileName);
        }

        public void Open()
        {
            // Each call creates a new connection for the stored path.
            Connection = new SqliteConnection("Data Source=" + FileName);
            Connection.Open();
        }
    }
}

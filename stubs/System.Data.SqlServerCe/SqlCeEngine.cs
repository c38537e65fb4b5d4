/*
 * Stand-in for SQL Server Compact's SqlCeEngine (System.Data.SqlServerCe), which no package registry
 * serves. The program's local database runs on SQLite instead: SqlCeConnection, SqlCeCommand,
 * SqlCeParameter and SqlCeTransaction are using aliases of SQLite's own classes in the files that
 * name them, and this class gives what SQLite lacks: CreateDatabase makes the empty database file
 * named by the connection string's data source, with |DataDirectory| expanded.
 */
using System;
using System.Data.SQLite;
using System.IO;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Creates the database file of a connection string.
    /// </summary>
    public class SqlCeEngine : IDisposable
    {
        private readonly string _connectionString;

        public SqlCeEngine(string connectionString)
        {
            if (connectionString == null) throw new ArgumentNullException("connectionString");
            _connectionString = connectionString;
        }

        /// <summary>
        /// Creates the database file; throws when a database already stands in it, as SQL Server
        /// Compact does (an empty file is what SQLite leaves when a connection opened a missing one).
        /// </summary>
        public void CreateDatabase()
        {
            string fileName = GetFileName(_connectionString);
            if (File.Exists(fileName) && new FileInfo(fileName).Length > 0)
                throw new IOException(string.Format("The database file '{0}' already exists.", fileName));

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            SQLiteConnection.CreateFile(fileName);
        }

        /// <summary>
        /// Gets the path of the database file of a connection string, with |DataDirectory| expanded.
        /// </summary>
        public static string GetFileName(string connectionString)
        {
            string fileName = new SQLiteConnectionStringBuilder(connectionString).DataSource;
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentException("The connection string names no data source.", "connectionString");

            const string dataDirectory = "|DataDirectory|";
            if (fileName.StartsWith(dataDirectory, StringComparison.OrdinalIgnoreCase))
            {
                string directory = AppDomain.CurrentDomain.GetData("DataDirectory") as string;
                if (string.IsNullOrEmpty(directory))
                    directory = AppDomain.CurrentDomain.BaseDirectory;
                fileName = Path.Combine(directory, fileName.Substring(dataDirectory.Length).TrimStart('\\', '/'));
            }
            return fileName;
        }

        public void Dispose()
        {
        }
    }
}

// Stand-in for FirebirdSql.EntityFrameworkCore.Firebird (the EF Core provider for Firebird), which is not
// served here. UseFirebird hands the context on to EF Core SQLite on the database file that the Firebird
// connection string names (Database=...); a Snapshot transaction is begun as SQLite's serializable one.
using System.Data;
using System.Data.Common;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Microsoft.EntityFrameworkCore
{
    public static class FbDbContextOptionsBuilderExtensions
    {
        public static DbContextOptionsBuilder UseFirebird(this DbContextOptionsBuilder aOptionsBuilder, string aConnectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = aConnectionString };
            string database = builder.TryGetValue("Database", out object? value) ? value?.ToString() ?? "" : "";
            return aOptionsBuilder.UseSqlite("Data Source=" + database).AddInterceptors(new SnapshotTransactionInterceptor());
        }

        private class SnapshotTransactionInterceptor : DbTransactionInterceptor
        {
            public override InterceptionResult<DbTransaction> TransactionStarting(DbConnection connection, TransactionStartingEventData eventData, InterceptionResult<DbTransaction> result)
            {
                if (eventData.IsolationLevel == IsolationLevel.Snapshot)
                {
                    return InterceptionResult<DbTransaction>.SuppressWithResult(connection.BeginTransaction(IsolationLevel.Serializable));
                }
                return result;
            }

            public override async ValueTask<InterceptionResult<DbTransaction>> TransactionStartingAsync(DbConnection connection, TransactionStartingEventData eventData, InterceptionResult<DbTransaction> result, CancellationToken cancellationToken = default)
            {
                if (eventData.IsolationLevel == IsolationLevel.Snapshot)
                {
                    return InterceptionResult<DbTransaction>.SuppressWithResult(await connection.BeginTransactionAsync(IsolationLevel.Serializable, cancellationToken));
                }
                return result;
            }
        }
    }
}

// Part of the SQL Server stand-in (SQL Server via SQLite, for this project): wraps each SqliteConnection
// EF Core creates for a context, so that EF's own commands and the Dapper commands run on
// Database.GetDbConnection() both go through SqlServerCommand.

using System.Data.Common;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Stubs.SqlServer;

internal sealed class SqlServerConnectionInterceptor : DbConnectionInterceptor
{
    public static readonly SqlServerConnectionInterceptor Instance = new();

    // EF's SQLite provider has already set the connection up (its functions: regexp, ef_compare,
    // ef_add, ...) by the time this runs, so the wrapped connection keeps them.
    public override DbConnection ConnectionCreated(ConnectionCreatedEventData eventData, DbConnection result)
    {
        if (result is not SqliteConnection sqlite)
        {
            return result;
        }

        // SQL Server's LIKE '%x%' (EF's string.Contains) ignores case; SQLite's instr does not.
        sqlite.CreateFunction(
            "instr",
            (string text, string part) => text == null || part == null
                ? (long?)null
                : text.IndexOf(part, StringComparison.OrdinalIgnoreCase) + 1,
            isDeterministic: true);
        return new SqlServerConnection(sqlite);
    }
}

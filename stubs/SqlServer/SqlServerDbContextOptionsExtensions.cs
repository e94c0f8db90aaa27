// Stand-in for the SQL Server provider of EF Core (Microsoft.EntityFrameworkCore.SqlServer), written
// for this project: UseSqlServer puts EF Core's SQLite provider on the SQLite file named by the
// connection string ("Data Source=...") and hands EF and Dapper a connection that runs the T-SQL the
// project's SQL uses (see SqlServerConnection, SqlServerCommand).

using Microsoft.EntityFrameworkCore.Infrastructure;
using Stubs.SqlServer;

namespace Microsoft.EntityFrameworkCore;

public static class SqlServerDbContextOptionsExtensions
{
    /// <summary>
    /// Configures the context for the SQLite file named by <paramref name="connectionString"/>.
    /// Every context instance creates its own connection from the string, so pooled or transient
    /// contexts share nothing. String and Guid columns compare without regard to case, as under
    /// SQL Server's default collation.
    /// </summary>
    public static DbContextOptionsBuilder UseSqlServer(this DbContextOptionsBuilder optionsBuilder, string connectionString)
    {
        DapperSqliteTypeHandlers.Register();

        optionsBuilder.UseSqlite(connectionString);
        optionsBuilder.AddInterceptors(SqlServerConnectionInterceptor.Instance);
        optionsBuilder.ReplaceService<IModelCustomizer, CaseInsensitiveModelCustomizer>();
        return optionsBuilder;
    }
}

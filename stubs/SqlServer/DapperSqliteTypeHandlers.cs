// Part of the SQL Server stand-in (SQL Server via SQLite, for this project): Dapper reads SQL Server's
// uniqueidentifier columns into Guid; SQLite keeps them as text (as EF Core's SQLite provider writes
// them), which Dapper cannot read into a Guid by itself. This handler teaches it.

using System.Data;
using Dapper;

namespace Stubs.SqlServer;

internal static class DapperSqliteTypeHandlers
{
    private static bool _registered;

    /// <summary>
    /// Registers the handler, once; Dapper registers it for Guid? too.
    /// </summary>
    public static void Register()
    {
        if (!_registered)
        {
            _registered = true;
            SqlMapper.AddTypeHandler(new GuidHandler());
        }
    }

    private sealed class GuidHandler : SqlMapper.TypeHandler<Guid>
    {
        public override Guid Parse(object value) => value switch
        {
            Guid guid => guid,
            string text => Guid.Parse(text),
            byte[] bytes => new Guid(bytes),
            _ => throw new DataException($"Cannot read a {value?.GetType().Name ?? "null"} as a Guid."),
        };

        // SqlServerCommand binds the Guid as the text EF Core stores.
        public override void SetValue(IDbDataParameter parameter, Guid value) => parameter.Value = value;
    }
}

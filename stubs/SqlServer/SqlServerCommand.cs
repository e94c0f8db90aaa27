// Part of the SQL Server stand-in (SQL Server via SQLite, for this project): a DbCommand around a
// SqliteCommand. At execution it turns the T-SQL the project's SQL uses into SQLite's (TSqlRewriter),
// matches parameter names without regard to case as SQL Server does, and binds the parameters, of any
// provider, as SqliteParameters, Guids as the upper-case text EF Core's SQLite provider stores.

using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Stubs.SqlServer;

internal sealed class SqlServerCommand : DbCommand
{
    private readonly SqliteCommand _inner;
    private readonly SqlServerParameterCollection _parameters = new();
    private SqlServerConnection _connection;
    private DbTransaction _transaction;

    public SqlServerCommand(SqlServerConnection connection)
    {
        _connection = connection;
        _inner = connection.Inner.CreateCommand();
    }

    public override string CommandText { get; set; } = string.Empty;

    public override int CommandTimeout
    {
        get => _inner.CommandTimeout;
        set => _inner.CommandTimeout = value;
    }

    public override CommandType CommandType
    {
        get => _inner.CommandType;
        set => _inner.CommandType = value;
    }

    public override bool DesignTimeVisible
    {
        get => _inner.DesignTimeVisible;
        set => _inner.DesignTimeVisible = value;
    }

    public override UpdateRowSource UpdatedRowSource
    {
        get => _inner.UpdatedRowSource;
        set => _inner.UpdatedRowSource = value;
    }

    protected override DbConnection DbConnection
    {
        get => _connection;
        set
        {
            _connection = (SqlServerConnection)value;
            _inner.Connection = _connection?.Inner;
        }
    }

    protected override DbParameterCollection DbParameterCollection => _parameters;

    protected override DbTransaction DbTransaction
    {
        get => _transaction;
        set
        {
            _inner.Transaction = ((SqlServerTransaction)value)?.Inner;
            _transaction = value;
        }
    }

    public override void Cancel() => _inner.Cancel();

    public override void Prepare() => Ready().Prepare();

    protected override DbParameter CreateDbParameter() => new SqliteParameter();

    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Ready().ExecuteReader(behavior);

    protected override async Task<DbDataReader> ExecuteDbDataReaderAsync(CommandBehavior behavior, CancellationToken cancellationToken) =>
        await Ready().ExecuteReaderAsync(behavior, cancellationToken);

    public override int ExecuteNonQuery() => Ready().ExecuteNonQuery();

    public override Task<int> ExecuteNonQueryAsync(CancellationToken cancellationToken) =>
        Ready().ExecuteNonQueryAsync(cancellationToken);

    public override object ExecuteScalar() => Ready().ExecuteScalar();

    public override Task<object> ExecuteScalarAsync(CancellationToken cancellationToken) =>
        Ready().ExecuteScalarAsync(cancellationToken);

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _inner.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Fills the SQLite command from this one: SQLite's SQL and a SqliteParameter per parameter.
    /// </summary>
    private SqliteCommand Ready()
    {
        var names = new List<string>(_parameters.Count);
        _inner.Parameters.Clear();
        foreach (DbParameter parameter in _parameters)
        {
            var name = SqlServerParameterCollection.BareName(parameter.ParameterName);
            names.Add(name);
            _inner.Parameters.Add(new SqliteParameter(name.Length == 0 ? name : "@" + name, ToSqliteValue(parameter.Value)));
        }

        _inner.CommandText = TSqlRewriter.Rewrite(CommandText, names);
        return _inner;
    }

    private static object ToSqliteValue(object value) => value switch
    {
        null => DBNull.Value,
        Guid guid => GuidText(guid),
        _ => value,
    };

    /// <summary>
    /// The text form of a Guid that EF Core's SQLite provider stores.
    /// </summary>
    private static string GuidText(Guid guid) => guid.ToString("D").ToUpperInvariant();
}

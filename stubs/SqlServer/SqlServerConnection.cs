// Part of the SQL Server stand-in (SQL Server via SQLite, for this project): a DbConnection around a
// SqliteConnection whose commands (SqlServerCommand) accept the T-SQL the project's SQL uses. Opening,
// closing and transactions are SQLite's own.

using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Stubs.SqlServer;

internal sealed class SqlServerConnection : DbConnection
{
    public SqlServerConnection(SqliteConnection inner)
    {
        Inner = inner;
        Inner.StateChange += (_, e) => OnStateChange(e);
    }

    public SqliteConnection Inner { get; }

    public override string ConnectionString
    {
        get => Inner.ConnectionString;
        set => Inner.ConnectionString = value;
    }

    public override string Database => Inner.Database;

    public override string DataSource => Inner.DataSource;

    public override string ServerVersion => Inner.ServerVersion;

    public override ConnectionState State => Inner.State;

    public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);

    public override void Open() => Inner.Open();

    public override Task OpenAsync(CancellationToken cancellationToken) => Inner.OpenAsync(cancellationToken);

    public override void Close() => Inner.Close();

    protected override DbCommand CreateDbCommand() => new SqlServerCommand(this);

    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) =>
        new SqlServerTransaction(this, Inner.BeginTransaction(isolationLevel));

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            Inner.Dispose();
        }

        base.Dispose(disposing);
    }
}

/// <summary>
/// A SqliteTransaction that names the wrapping connection as its own.
/// </summary>
internal sealed class SqlServerTransaction : DbTransaction
{
    private readonly SqlServerConnection _connection;

    public SqlServerTransaction(SqlServerConnection connection, SqliteTransaction inner)
    {
        _connection = connection;
        Inner = inner;
    }

    public SqliteTransaction Inner { get; }

    public override IsolationLevel IsolationLevel => Inner.IsolationLevel;

    protected override DbConnection DbConnection => _connection;

    public override void Commit() => Inner.Commit();

    public override void Rollback() => Inner.Rollback();

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            Inner.Dispose();
        }

        base.Dispose(disposing);
    }
}

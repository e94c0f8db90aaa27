// Part of the SQL Server stand-in (SQL Server via SQLite, for this project): the parameters of a
// SqlServerCommand. It holds DbParameters of any provider (EF's FromSqlRaw passes SqlParameters) and
// finds them by name without regard to case or to the '@' prefix, as SqlParameterCollection does.

using System.Collections;
using System.Data.Common;

namespace Stubs.SqlServer;

internal sealed class SqlServerParameterCollection : DbParameterCollection
{
    private readonly List<DbParameter> _items = new();

    public override int Count => _items.Count;

    public override object SyncRoot => ((ICollection)_items).SyncRoot;

    /// <summary>
    /// The name without its '@', ':' or '$' prefix.
    /// </summary>
    public static string BareName(string parameterName) => parameterName?.TrimStart('@', ':', '$') ?? string.Empty;

    /// <summary>
    /// A parameter already held by another collection, or already in this one, is added here all
    /// the same, while SqlParameterCollection throws ArgumentException for it.
    /// </summary>
    public override int Add(object value)
    {
        _items.Add(AsParameter(value));
        return _items.Count - 1;
    }

    public override void AddRange(Array values)
    {
        foreach (var value in values)
        {
            Add(value);
        }
    }

    public override void Clear() => _items.Clear();

    public override bool Contains(object value) => IndexOf(value) >= 0;

    public override bool Contains(string value) => IndexOf(value) >= 0;

    public override void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);

    public override IEnumerator GetEnumerator() => _items.GetEnumerator();

    public override int IndexOf(object value) => value is DbParameter parameter ? _items.IndexOf(parameter) : -1;

    public override int IndexOf(string parameterName) =>
        _items.FindIndex(p => string.Equals(BareName(p.ParameterName), BareName(parameterName), StringComparison.OrdinalIgnoreCase));

    public override void Insert(int index, object value) => _items.Insert(index, AsParameter(value));

    /// <summary>
    /// A parameter that is not in the list is ignored here, while SqlParameterCollection throws
    /// ArgumentException for it.
    /// </summary>
    public override void Remove(object value) => _items.Remove(AsParameter(value));

    public override void RemoveAt(int index) => _items.RemoveAt(index);

    public override void RemoveAt(string parameterName) => _items.RemoveAt(FindIndex(parameterName));

    protected override DbParameter GetParameter(int index) => _items[index];

    protected override DbParameter GetParameter(string parameterName) => _items[FindIndex(parameterName)];

    protected override void SetParameter(int index, DbParameter value) => _items[index] = AsParameter(value);

    protected override void SetParameter(string parameterName, DbParameter value) => _items[FindIndex(parameterName)] = AsParameter(value);

    private int FindIndex(string parameterName)
    {
        var index = IndexOf(parameterName);
        return index >= 0 ? index : throw new IndexOutOfRangeException($"No parameter named '{parameterName}'.");
    }

    /// <summary>
    /// Null gives InvalidCastException in this stub, while SqlParameterCollection throws
    /// ArgumentNullException.
    /// </summary>
    private static DbParameter AsParameter(object value) =>
        value as DbParameter ?? throw new InvalidCastException($"A {value?.GetType().Name ?? "null"} is not a DbParameter.");
}

// Part of the SQL Server stand-in (SQL Server via SQLite, for this project): turns the T-SQL that the
// project's SQL uses and SQLite lacks into SQLite's: drops the dbo. schema prefix, moves
// "DELETE ... OUTPUT deleted.* WHERE ..." to "DELETE ... WHERE ... RETURNING *", and spells each
// @parameter as the supplied parameter whose name differs only in case. Text in quotes is left alone.

using System.Text;
using System.Text.RegularExpressions;

namespace Stubs.SqlServer;

internal static class TSqlRewriter
{
    // A quoted string literal; Split keeps it (captured) between the pieces of code.
    private static readonly Regex Literal = new(@"('(?:[^']|'')*')", RegexOptions.Compiled);

    private static readonly Regex DboPrefix = new(
        @"(?<![\w\]"".])(?:\[dbo\]|dbo)\.", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    private static readonly Regex Parameter = new(@"(?<![\w@])@(\w+)", RegexOptions.Compiled);

    private static readonly Regex OutputDeleted = new(
        @"\bOUTPUT\s+deleted\.\*\s*([^;]*)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    /// <param name="sql">The SQL as given.</param>
    /// <param name="parameterNames">The supplied parameters' names, without prefix.</param>
    public static string Rewrite(string sql, IReadOnlyList<string> parameterNames)
    {
        if (string.IsNullOrEmpty(sql))
        {
            return sql;
        }

        var result = new StringBuilder(sql.Length + 16);
        var pieces = Literal.Split(sql);
        for (int i = 0; i < pieces.Length; i++)
        {
            var piece = pieces[i];
            if (i % 2 == 0)
            {
                piece = DboPrefix.Replace(piece, string.Empty);
                piece = Parameter.Replace(piece, m => "@" + MatchName(m.Groups[1].Value, parameterNames));
                piece = OutputDeleted.Replace(piece, "$1 RETURNING *");
            }

            result.Append(piece);
        }

        return result.ToString();
    }

    private static string MatchName(string name, IReadOnlyList<string> parameterNames)
    {
        string caseless = null;
        foreach (var candidate in parameterNames)
        {
            if (candidate == name)
            {
                return name;
            }

            if (caseless == null && string.Equals(candidate, name, StringComparison.OrdinalIgnoreCase))
            {
                caseless = candidate;
            }
        }

        return caseless ?? name;
    }
}

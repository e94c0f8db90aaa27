// Stand-in for the maker's metadata filter library (GALREVAN.Metadata), written for this project:
// BuildMetadataQuery turns the filter model into a SQL condition over the MetadataContent column,
// using SQLite's JSON functions where the library used SQL Server's OPENJSON.

using System.Globalization;
using GALREVAN.Metadata.Models.Query;

namespace GALREVAN.Metadata.Common.Extensions
{
    public static class MetadataQueryExtensions
    {
        // MetadataContent holds a JSON array of {"FieldName": ..., "FieldValues": "..."} entries.
        // json_each gives one row "m" per entry. The entry's fields are read by path from the whole
        // column, which gives NULL (never an error) when an entry is not an object; text that is not
        // JSON is read as no entries.
        private const string EntrySource =
            "json_each(CASE WHEN json_valid([MetadataContent]) THEN [MetadataContent] END) AS m";
        private const string FieldNameSql = "json_extract([MetadataContent], m.fullkey || '.FieldName')";
        private const string FieldValuesSql =
            "CAST(json_extract([MetadataContent], m.fullkey || '.FieldValues') AS TEXT)";
        private const string TrimmedValuesSql = "trim(" + FieldValuesSql + ")";

        // TRY_CONVERT(int, FieldValues): an optionally signed run of digits, else NULL.
        private const string IntegerValuesSql =
            "CASE WHEN " + TrimmedValuesSql + " GLOB '[-+0-9]*' AND substr(" + TrimmedValuesSql + ", 2) NOT GLOB '*[^0-9]*' AND "
            + TrimmedValuesSql + " GLOB '*[0-9]' THEN CAST(" + TrimmedValuesSql + " AS INTEGER) END";

        // TRY_CONVERT(datetime, FieldValues): an ISO-8601 date/time as comparable text, else NULL.
        private const string DateValuesSql = "strftime('%Y-%m-%d %H:%M:%f', " + FieldValuesSql + ")";
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        /// <summary>
        /// Builds the condition (no leading AND) that a row's MetadataContent must meet, and adds
        /// its values to <paramref name="parameters"/> under names starting with "@Meta". Each group
        /// is (EXISTS ... AND|OR EXISTS ...), one EXISTS per filter over the metadata entries; the
        /// groups are joined left to right by their CombineOperators. Empty when there is no filter.
        /// </summary>
        public static string BuildMetadataQuery<T>(this IListMetadataFilterQuery query, Dictionary<string, object> parameters)
        {
            var condition = string.Empty;
            if (query?.MetaDataQueries == null)
            {
                return condition;
            }

            for (int g = 0; g < query.MetaDataQueries.Count; g++)
            {
                var group = query.MetaDataQueries[g];
                var groupSql = BuildGroup(group, g, parameters);
                if (groupSql.Length == 0)
                {
                    continue;
                }

                condition = condition.Length == 0
                    ? groupSql
                    : $"({condition} {(IsOperator(group.CombineOperators, "OR") ? "OR" : "AND")} {groupSql})";
            }

            return condition;
        }

        private static string BuildGroup(MetadataFilterQuery group, int g, Dictionary<string, object> parameters)
        {
            if (group?.Filters == null || group.Filters.Count == 0)
            {
                return string.Empty;
            }

            var filters = group.Filters.Select((filter, f) =>
                $"EXISTS (SELECT 1 FROM {EntrySource} WHERE {BuildFilter(filter, $"{g}_{f}", parameters)})");
            return $"({string.Join(IsOperator(group.LinkCombineOperators, "AND") ? " AND " : " OR ", filters)})";
        }

        // All comparisons of one filter are checked against the same metadata entry.
        private static string BuildFilter(MetadataFilterObject filter, string key, Dictionary<string, object> parameters)
        {
            var nameParameter = $"@MetaFieldName_{key}";
            parameters[nameParameter] = (object)filter.FieldName ?? DBNull.Value;
            var sql = $"{FieldNameSql} COLLATE NOCASE = {nameParameter}";
            if (filter.Compare == null || filter.Compare.Count == 0)
            {
                return sql;
            }

            var compares = filter.Compare.Select((compare, c) =>
                BuildCompare(compare, $"@MetaFieldValue_{key}_{c}", parameters));
            return $"{sql} AND ({string.Join(IsOperator(filter.LinkCombineOperators, "AND") ? " AND " : " OR ", compares)})";
        }

        private static string BuildCompare(CompareModel compare, string parameter, Dictionary<string, object> parameters)
        {
            var dataType = compare.DataType?.Trim().ToUpperInvariant();
            var fieldOperator = GetFieldOperator(compare.FieldOperator);

            // LIST values, and any LIKE comparison, match when the stored text contains the value.
            if (dataType == "LIST" || fieldOperator == "LIKE")
            {
                parameters[parameter] = "%" + EscapeLike(compare.FieldValues) + "%";
                return $@"{FieldValuesSql} {(fieldOperator == "<>" ? "NOT LIKE" : "LIKE")} {parameter} ESCAPE '\'";
            }

            switch (dataType)
            {
                case "DATE":
                    parameters[parameter] = Convert.ToDateTime(compare.FieldValues, CultureInfo.InvariantCulture)
                        .ToString(DateFormat, CultureInfo.InvariantCulture);
                    return $"{DateValuesSql} {fieldOperator} {parameter}";
                case "NUMBER":
                    parameters[parameter] = Convert.ToInt32(compare.FieldValues, CultureInfo.InvariantCulture);
                    return $"{IntegerValuesSql} {fieldOperator} {parameter}";
                default:
                    // TEXT: compared without regard to (ASCII) case, like SQL Server's default collation.
                    parameters[parameter] = (object)compare.FieldValues ?? DBNull.Value;
                    return $"{FieldValuesSql} COLLATE NOCASE {fieldOperator} {parameter}";
            }
        }

        private static string GetFieldOperator(string fieldOperator) =>
            fieldOperator?.Trim().ToUpperInvariant() switch
            {
                "GT" => ">",
                "GE" or "GTE" => ">=",
                "LT" => "<",
                "LE" or "LTE" => "<=",
                "NE" or "NEQ" or "NQE" => "<>",
                "LIKE" or "CONTAINS" => "LIKE",
                _ => "=",
            };

        private static bool IsOperator(string value, string expected) =>
            string.Equals(value?.Trim(), expected, StringComparison.OrdinalIgnoreCase);

        private static string EscapeLike(string value) =>
            (value ?? string.Empty).Replace(@"\", @"\\").Replace("%", @"\%").Replace("_", @"\_");
    }
}

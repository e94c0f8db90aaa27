// Stand-in for the maker's metadata filter library (GALREVAN.Metadata), written for this project:
// the filter model that the query models carry and that BuildMetadataQuery turns into SQL.

namespace GALREVAN.Metadata.Models.Query
{
    /// <summary>
    /// A query model that carries metadata filter groups.
    /// </summary>
    public interface IListMetadataFilterQuery
    {
        List<MetadataFilterQuery> MetaDataQueries { get; set; }
    }

    /// <summary>
    /// One group of metadata filters.
    /// </summary>
    public class MetadataFilterQuery
    {
        /// <summary>
        /// "AND" or "OR": joins this group to the groups before it (default AND).
        /// </summary>
        public string CombineOperators { get; set; }

        /// <summary>
        /// "AND": every filter of the group must match; anything else: any one filter.
        /// </summary>
        public string LinkCombineOperators { get; set; }

        public List<MetadataFilterObject> Filters { get; set; }
    }

    /// <summary>
    /// Conditions on one metadata field; all of them are checked against the same metadata entry.
    /// </summary>
    public class MetadataFilterObject
    {
        /// <summary>
        /// "AND": every comparison must hold; anything else: any one comparison.
        /// </summary>
        public string LinkCombineOperators { get; set; }

        public string FieldName { get; set; }

        public List<CompareModel> Compare { get; set; }
    }

    /// <summary>
    /// One comparison of a metadata field's value.
    /// </summary>
    public class CompareModel
    {
        public string FieldValues { get; set; }

        /// <summary>
        /// EQ, NE/NEQ/NQE, GT, GE/GTE, LT, LE/LTE, LIKE/CONTAINS; anything else compares with "=".
        /// </summary>
        public string FieldOperator { get; set; }

        /// <summary>
        /// TEXT, NUMBER, DATE or LIST; anything else compares as TEXT.
        /// </summary>
        public string DataType { get; set; }
    }
}

/*
 * Pairs a SQL text with the SqlParameter values it uses.
 */
using Microsoft.Data.SqlClient;

namespace GALREVAN.OrderService.Business
{
    public class RawSQLModel
    {
        public string SqlClause { get; set; }
        public IEnumerable<SqlParameter> Parameters { get; set; }
    }
}

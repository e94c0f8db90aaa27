// Stand-in for the maker's DB helpers (GALREVAN.Framework.DB.Extensions), written for this project
// from the calls src/ makes.

using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;

namespace GALREVAN.Framework.DB.Extensions;

public static class DbExtensions
{
    /// <summary>
    /// Opens the connection when it is closed; an open connection is left as it is.
    /// </summary>
    public static void OpenConnectionIfNeeded(this DbConnection connection)
    {
        if (connection.State == ConnectionState.Closed)
        {
            connection.Open();
        }
    }

    /// <summary>
    /// One SqlParameter per entry, named by its key; a null value is sent as DBNull.
    /// </summary>
    public static SqlParameter[] ConvertToSqlParameters(this IDictionary<string, object> parameters)
    {
        return parameters.Select(p => new SqlParameter(p.Key, p.Value ?? DBNull.Value)).ToArray();
    }
}

// Stand-in for clsDBProcess of the maker's ZENMETOR.Util library (not in this repository):
// runs a query on the POPs SQL Server database (connection string "POPs" in App.config).
using System.Configuration;
using System.Data.SqlClient;

namespace ZENMETOR.Util
{
    public static class clsDBProcess
    {
        /// <summary>The first cell of the query's result, as text; the flag of the maker's signature is not used here.</summary>
        public static string DBSelect(string sql, bool flag)
        {
            using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["POPs"].ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                return command.ExecuteScalar()?.ToString();
            }
        }
    }
}

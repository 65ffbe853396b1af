/*
 * Runs one SQL statement that returns no rows against SQL Server. It builds the connection string
 * from the given server, database and credentials, and disposes the connection after the statement
 * completes.
 */
using System.Data.SqlClient;

namespace POPs_UpdateMiddleEast.Classes
{
    public class DatabaseQuery
    {
        public static void ExecuteQuery(string server, string db, string username, string password, string query)
        {
            using (SqlConnection sql_cnn = new SqlConnection("data source=" + server + ";database="+ db + ";USER ID=" + username + ";PASSWORD=" + password))
            {
                sql_cnn.Open();
                using (SqlCommand command = new SqlCommand(query, sql_cnn))
                {
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}

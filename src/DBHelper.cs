using System.Configuration;
using Npgsql;

namespace WechatTest
{
    public class DBHelper
    {
        /// <summary>
        /// Runs sql on the PostgreSQL database of the connection string "ConnectionString" and
        /// returns the first column of the first row, or null when there is no row.
        /// </summary>
        public static object GetSingle(string sql)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                return command.ExecuteScalar();
            }
        }
    }
}

/*
 * Keeps the connection string passed in and, on each GetDate call, opens a new MySQL connection
 * just to read the server clock with SELECT NOW().
 */
using System;
using MySqlConnector;

public class DBEngine
{
    string ConnectionString;

    public DBEngine(string connectionString)
    {
        ConnectionString = connectionString;
    }

    // The database server's current date and time.
    public DateTime GetDate()
    {
        using (MySqlConnection con = new MySqlConnection(ConnectionString))
        using (MySqlCommand cmd = new MySqlCommand("SELECT NOW()", con))
        {
            con.Open();
            return Convert.ToDateTime(cmd.ExecuteScalar());
        }
    }
}

/*
 * Turns pipe-separated parameter strings into typed MySQL parameters for a stored procedure and
 * lets a MySqlDataAdapter fill one DataSet from it, opening and closing its own connection.
 */
using System;
using System.Configuration;
using System.Data;
using System.Globalization;
using MySqlConnector;

namespace BusinessLogicLayer
{
    public class GenericStoreProcedure
    {
        public enum ParamDBType { varchar, DateTime, integer }
        public enum ParamType { Input }

        // Runs the procedure on DBConnectionDefault and returns each of its result sets as a table.
        // Each parameter is "Name|ParamDBType|Size|Value|ParamType"; the value may itself hold '|'.
        public DataSet Procedure_DataSet(string[] parameter, string procedureName)
        {
            DataSet dsResult = new DataSet();
            using (MySqlConnection con = new MySqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
            using (MySqlCommand cmd = new MySqlCommand(procedureName, con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                foreach (string param in parameter)
                {
                    string[] part = param.Split('|');
                    // Every part between the size and the last part is joined back, so
                    // "@Note|varchar|50|a|b|Input" splits into six parts and gives the value
                    // "a|b".
                    string value = String.Join("|", part, 3, part.Length - 4);
                    MySqlParameter dbParam = cmd.Parameters.AddWithValue(part[0], value);
                    // The last part must name a ParameterDirection member such as Input, or
                    // Enum.Parse throws.
                    dbParam.Direction = (ParameterDirection)Enum.Parse(typeof(ParameterDirection), part[part.Length - 1]);
                    // A size of -1 leaves Size unset.
                    if (int.Parse(part[2]) != -1)
                    {
                        dbParam.Size = int.Parse(part[2]);
                    }
                    if (part[1] == ParamDBType.DateTime.ToString())
                    {
                        // An empty DateTime value is sent as NULL; other text is parsed with the
                        // invariant culture, so "2020-03-01" reads the same on any server.
                        dbParam.Value = value == String.Empty ? (object)DBNull.Value : DateTime.Parse(value, CultureInfo.InvariantCulture);
                    }
                    else if (part[1] == ParamDBType.integer.ToString())
                    {
                        dbParam.Value = int.Parse(value);
                    }
                }
                new MySqlDataAdapter(cmd).Fill(dsResult);
            }
            return dsResult;
        }
    }
}

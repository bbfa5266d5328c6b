using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Brisalin.IBOSS.PRD.WCF.DataModels;
using MySqlConnector;

namespace Brisalin.IBOSS.PRD.Basics.DataAccess
{
    /// <summary>
    /// Runs the service's SQL against the database named by the environment variable IBOSS_DB.
    /// MariaDB in Oracle mode, started by stubs/oracle-server.sh, stands in for the Oracle server,
    /// so the connection goes through MySqlConnector.
    /// </summary>
    public static class OracleDB
    {
        // Column names of a request go into the SQL text, so they follow the rule that
        // PPModuleLogic.Seq states for a sequence name: a letter, then letters, digits, _, $ or #.
        private static readonly Regex Identifier = new Regex(@"^[A-Za-z][A-Za-z0-9_$#]*$");

        #region Open
        private static MySqlConnection Open()
        {
            MySqlConnection conn = new MySqlConnection(Environment.GetEnvironmentVariable("IBOSS_DB"));
            conn.Open();
            return conn;
        }
        #endregion

        #region Command
        /// <summary>
        /// A command for the SQL with its parameters, on the connection and, if given, the transaction.
        /// </summary>
        internal static MySqlCommand Command(string sql, Dictionary<string, object> parameters, MySqlConnection conn, MySqlTransaction tran)
        {
            MySqlCommand cmd = new MySqlCommand(sql, conn, tran);
            foreach (KeyValuePair<string, object> p in parameters ?? new Dictionary<string, object>())
            {
                cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
            }
            return cmd;
        }
        #endregion

        #region ExecuteScalar
        /// <summary>
        /// The first column of the first row, on a connection of its own.
        /// </summary>
        public static object ExecuteScalar(string sql)
        {
            using (MySqlConnection conn = Open())
            {
                return Command(sql, null, conn, null).ExecuteScalar();
            }
        }
        #endregion

        #region GetConn
        /// <summary>
        /// Opens a connection and begins a transaction on it.
        /// </summary>
        public static IDBTransaction GetConn()
        {
            return new DBTransaction(Open());
        }
        #endregion

        #region ExecuteNonQuery
        /// <summary>
        /// Runs one statement and returns the rows it changed: inside conn's transaction when given,
        /// committing and closing it when isCommit is true, else on a connection of its own.
        /// </summary>
        public static int ExecuteNonQuery(string sql, Dictionary<string, object> parameters = null, IDBTransaction conn = null, bool isCommit = false)
        {
            if (conn == null)
            {
                using (MySqlConnection own = Open())
                {
                    return Command(sql, parameters, own, null).ExecuteNonQuery();
                }
            }
            int rows;
            try
            {
                rows = conn.ExecuteNonQuery(sql, parameters);
            }
            catch
            {
                // A failed step undoes the earlier ones, so a copy is never left half done.
                conn.Rollback();
                throw;
            }
            if (isCommit)
            {
                conn.Commit();
            }
            return rows;
        }
        #endregion

        #region ExecuteDataSetSRE
        /// <summary>
        /// Searches the table for the rows that match the request's conditions, in the given order.
        /// </summary>
        public static ServiceResultEntity ExecuteDataSetSRE(string tableName, string action, ClientRequestEntity cre, string orderBy)
        {
            CheckNames(cre);
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            string sql = "select * from " + tableName + Where(cre, parameters) + " order by " + orderBy;
            DataSet ds = new DataSet();
            using (MySqlConnection conn = Open())
            {
                new MySqlDataAdapter(Command(sql, parameters, conn, null)).Fill(ds);
            }
            return new ServiceResultEntity { Data = ds };
        }
        #endregion

        #region ExecuteNonQuerySRE
        /// <summary>
        /// Inserts the request's fields, updates the rows that match its conditions with its fields,
        /// or deletes the rows that match its conditions, as action says.
        /// </summary>
        public static ServiceResultEntity ExecuteNonQuerySRE(string tableName, string action, ClientRequestEntity cre)
        {
            CheckNames(cre);
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            List<string> fields = (cre == null ? new List<string>() : cre.Fields.Keys.ToList());
            List<string> names = fields.Select((f, i) => Add(parameters, "f" + i, cre.Fields[f])).ToList();
            string sql;
            switch (action)
            {
                case "insert":
                    sql = "insert into " + tableName + " (" + string.Join(", ", fields) + ") values (" + string.Join(", ", names) + ")";
                    break;
                case "update":
                    sql = "update " + tableName + " set " + string.Join(", ", fields.Select((f, i) => f + " = " + names[i])) + Where(cre, parameters);
                    break;
                case "delete":
                    sql = "delete from " + tableName + Where(cre, parameters);
                    break;
                default:
                    throw new ArgumentException("Unknown action.", "action");
            }
            return new ServiceResultEntity { AffectedRows = ExecuteNonQuery(sql, parameters) };
        }
        #endregion

        #region CheckNames
        /// <summary>
        /// Refuses a request whose column names are not identifiers, before any SQL is built.
        /// </summary>
        private static void CheckNames(ClientRequestEntity cre)
        {
            if (cre != null && cre.Fields.Keys.Concat(cre.Conditions.Keys).Any(name => !Identifier.IsMatch(name)))
            {
                throw new ArgumentException("Invalid column name.", "cre");
            }
        }
        #endregion

        #region Where
        /// <summary>
        /// " where" each condition "= @parameter" joined by "and", or "" without conditions.
        /// </summary>
        private static string Where(ClientRequestEntity cre, Dictionary<string, object> parameters)
        {
            if (cre == null || cre.Conditions.Count == 0)
            {
                return "";
            }
            return " where " + string.Join(" and ", cre.Conditions.Select((c, i) => c.Key + " = " + Add(parameters, "c" + i, c.Value)));
        }
        #endregion

        #region Add
        /// <summary>
        /// Adds a parameter and returns its name for the SQL text.
        /// </summary>
        private static string Add(Dictionary<string, object> parameters, string name, object value)
        {
            parameters["@" + name] = value;
            return "@" + name;
        }
        #endregion
    }
}

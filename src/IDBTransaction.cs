using System.Collections.Generic;
using MySqlConnector;

namespace Brisalin.IBOSS.PRD.Basics.DataAccess
{
    /// <summary>
    /// One open connection with a transaction begun on it, shared by the steps of a copy.
    /// </summary>
    public interface IDBTransaction
    {
        /// <summary>
        /// The first column of the first row, read inside the transaction.
        /// </summary>
        object GetSqlResultToObj(string sql);

        /// <summary>
        /// Runs one statement inside the transaction and returns the rows it changed.
        /// </summary>
        int ExecuteNonQuery(string sql, Dictionary<string, object> parameters);

        /// <summary>
        /// Commits the transaction and closes the connection.
        /// </summary>
        void Commit();

        /// <summary>
        /// Rolls the transaction back and closes the connection.
        /// </summary>
        void Rollback();
    }

    /// <summary>
    /// The transaction that OracleDB.GetConn hands out.
    /// </summary>
    internal class DBTransaction : IDBTransaction
    {
        private readonly MySqlConnection conn;
        private readonly MySqlTransaction tran;

        public DBTransaction(MySqlConnection conn)
        {
            this.conn = conn;
            tran = conn.BeginTransaction();
        }

        public object GetSqlResultToObj(string sql)
        {
            return OracleDB.Command(sql, null, conn, tran).ExecuteScalar();
        }

        public int ExecuteNonQuery(string sql, Dictionary<string, object> parameters)
        {
            return OracleDB.Command(sql, parameters, conn, tran).ExecuteNonQuery();
        }

        public void Commit()
        {
            tran.Commit();
            conn.Dispose();
        }

        public void Rollback()
        {
            tran.Rollback();
            conn.Dispose();
        }
    }
}

/*
 * Runs SQL against SQL Server for the business logic layer, either as plain text or as stored
 * procedures, and gives back a DataSet, a DataTable or nothing. The stored procedure methods all
 * build their command through CreateProcedureCommand, and every method uses the connection string
 * that its instance read when it was constructed.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace DORROVIA.WHS.DataAccess
{
    /// <summary>
    /// Sends the business logic layer's SQL text and stored procedure calls to SQL Server. Each call
    /// opens its own connection and closes it; exceptions go to the caller.
    /// </summary>
    public class DBAccess
    {
        private readonly string connectionString;

        public DBAccess()
        {
            // Read once per instance; if the variable is unset, the string is null and the failure
            // shows only when a call opens a connection.
            connectionString = Environment.GetEnvironmentVariable("WHS_CONNECTION_STRING");
        }

        public DataSet RunSQLReturnDS(string strSql)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlDataAdapter adapter = new SqlDataAdapter(strSql, connection))
            {
                DataSet ds = new DataSet();
                // Fill opens and closes the connection itself, so no Open is needed; each result
                // set of the text becomes one table, in order.
                adapter.Fill(ds);
                return ds;
            }
        }

        public void RunSQL(string strSql)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = new SqlCommand(strSql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        public void RunSP(string procName, SqlParameter[] procParams)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = CreateProcedureCommand(procName, procParams, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        public DataTable RunSPReturnDataTable(string procName, SqlParameter[] procParams)
        {
            DataTable dt = new DataTable();
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlDataAdapter adapter = new SqlDataAdapter(CreateProcedureCommand(procName, procParams, connection)))
            {
                // Filling a DataTable keeps only the procedure's first result set, whereas
                // RunSPReturnDataSet keeps them all.
                adapter.Fill(dt);
            }
            return dt;
        }

        public DataSet RunSPReturnDataSet(string procName, SqlParameter[] procParams)
        {
            DataSet ds = new DataSet();
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlDataAdapter adapter = new SqlDataAdapter(CreateProcedureCommand(procName, procParams, connection)))
            {
                adapter.Fill(ds);
            }
            return ds;
        }

        // The caller's parameters are added as they are, so output values come back in them.
        private static SqlCommand CreateProcedureCommand(string procName, SqlParameter[] procParams, SqlConnection connection)
        {
            SqlCommand command = new SqlCommand(procName, connection);
            command.CommandType = CommandType.StoredProcedure;
            // procParams must not be null, so pass an empty array for a procedure without
            // parameters; each call also needs new SqlParameter objects, since a parameter already
            // in another command's collection is refused.
            command.Parameters.AddRange(procParams);
            return command;
        }
    }
}

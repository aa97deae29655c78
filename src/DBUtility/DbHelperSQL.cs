/*
 * Runs parameterized SQL Server commands through one shared routine that opens a fresh connection
 * from the static connection string, binds the parameters, runs a caller-supplied delegate, and
 * clears the parameters before disposing everything; the public methods differ only in that
 * delegate.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace DBUtility
{
    /// <summary>SQL Server 数据访问</summary>
    public abstract class DbHelperSQL
    {
        /// <summary>
        /// Must be assigned before any call, since every execution builds its own connection from
        /// this value.
        /// </summary>
        public static string connectionString;

        public static DataSet Query(string SQLString, params SqlParameter[] cmdParms)
        {
            return Execute(SQLString, cmdParms, cmd =>
            {
                DataSet ds = new DataSet();
                // Each result set the command returns becomes one table in the DataSet.
                new SqlDataAdapter(cmd).Fill(ds);
                return ds;
            });
        }

        public static object GetSingle(string SQLString, params SqlParameter[] cmdParms)
        {
            return Execute(SQLString, cmdParms, cmd => cmd.ExecuteScalar());
        }

        public static int ExecuteSql(string SQLString, params SqlParameter[] cmdParms)
        {
            return Execute(SQLString, cmdParms, cmd => cmd.ExecuteNonQuery());
        }

        /// <summary>打开连接执行命令，未赋值的参数作为 NULL 传给数据库，执行后释放参数</summary>
        private static T Execute<T>(string SQLString, SqlParameter[] cmdParms, Func<SqlCommand, T> run)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(SQLString, connection))
            {
                connection.Open();
                // A call with no parameters gets an empty params array, so this loop is skipped.
                foreach (SqlParameter parm in cmdParms)
                {
                    if (parm.Value == null)
                        parm.Value = DBNull.Value;
                    cmd.Parameters.Add(parm);
                }
                T result = run(cmd);
                // Detaching the parameters lets callers reuse the same SqlParameter objects in
                // another command.
                cmd.Parameters.Clear();
                return result;
            }
        }
    }
}

/*
 * Calls the stored procedure named in sql, passing each args entry as a string parameter, and
 * returns the open reader.
 */
using MySql.Data.MySqlClient;
namespace db
{
    /// <summary>
    /// 获取存储过程的命令
    /// </summary>
    class StoreProcedureCommand:AbstractCommand
    {
        /// <summary>
        /// 执行sql命令
        /// </summary>
        /// <returns>存储过程的执行结果</returns>
        public override object ExecuteSqlCommand()
        {
            object result = null;
            MySqlCommand command = CreateCommand(this.sql, this.conn.mySqlConnection);
            command.CommandType = System.Data.CommandType.StoredProcedure;
            if (this.args != null)
            {
                // Keys are used as parameter names exactly as given. With null args, the procedure
                // is called without parameters.
                foreach (var arg in this.args) command.Parameters.AddWithValue(arg.Key, arg.Value);
            }

            result = command.ExecuteReader();           
            return result;
        }

    }
}

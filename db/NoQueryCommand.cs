/*
 * Runs sql as a non-query and returns the affected row count boxed as an int.
 */
using MySql.Data.MySqlClient;
using System;
namespace db
{
    /// <summary>
    /// 插入,更新和删除 命令
    /// </summary>
    class NoQueryCommand:AbstractCommand
    {
        /// <summary>
        /// 执行sql命令
        /// </summary>
        /// <returns>返回受影响的行数</returns>
        public override object ExecuteSqlCommand()
        {
            object result = null;
            try
            {
                MySqlCommand command = CreateCommand(this.sql,this.conn.mySqlConnection);
                // Any failure, including a null command or connection, is only logged, so the
                // caller receives null rather than an exception.
                result = command.ExecuteNonQuery();
            }
            catch (System.Exception e)
            {

                System.Console.WriteLine(e.Message);
                System.Console.WriteLine("ExecuteNonQuery执行异常");     
            }
            return result;
        }
    }
}

/*
 * Runs sql with ExecuteReader and returns the open MySqlDataReader, which the caller must read and
 * close before the connection can run another command.
 */
using MySql.Data.MySqlClient;
using System;
namespace db
{
    /// <summary>
    /// 查询命令
    /// </summary>
    class QueryCommand:AbstractCommand
    {
        /// <summary>
        /// 执行sq命令
        /// </summary>
        /// <returns>返回一个MySqlDataReader对象用于封装查询的结果</returns>
        public override object ExecuteSqlCommand()
        {
            object result = null;
            try
            {
                MySqlCommand command = CreateCommand(this.sql, this.conn.mySqlConnection);
                result = command.ExecuteReader();
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e.Message);
                System.Console.WriteLine("ExecuteReader执行异常");
                // Unlike NoQueryCommand, it rethrows after logging, so a failed query reaches
                // DBAccess.GetResult and its caller.
                throw;
            }
            return result;
        }


    }
}

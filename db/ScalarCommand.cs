using MySql.Data.MySqlClient;
using System;

namespace db
{
    class ScalarCommand:AbstractCommand
    {
        public override object ExecuteSqlCommand()
        {
            object result = null;
            MySqlCommand command = null;
            try
            {
                command = CreateCommand(this.sql, this.conn.mySqlConnection);
                result = command.ExecuteScalar();
            }
            catch (System.Exception e)
            {

                System.Console.WriteLine(e.Message);
                System.Console.WriteLine("ExecuteScalar执行异常");

                if (conn != null)
                {
                    // The connection is disposed but not removed from the pool here; the exception
                    // tells the caller to leave it out.
                    conn.Dispose();//发生异常释放该连接
                }
                throw;

            }
            return result;
        }


    }
}

/*
 * Base for command objects that carry SQL text, a pooled Connection, a statement list and a
 * parameter map, and turn them into MySqlCommand objects bound to the connection's underlying
 * MySqlConnection; each subclass decides in ExecuteSqlCommand what running the command yields.
 */
namespace DatabaseDLL
{
    abstract class AbstractCommand
    {
        public string sql { get; set; }
        //事务中存储多个sql
        public System.Collections.Generic.List<string> strs { get; set; }
        public Connection conn { get; set; }
        //存储过程参数
        public System.Collections.Generic.Dictionary<string, string> args { get; set; }


        /// <summary>
        /// Neither constructor sets strs or args, so both stay null until assigned.
        /// </summary>
        public AbstractCommand()
        {
            this.sql = null;
            this.conn = null;
        }
        public AbstractCommand(string sql, Connection conn)
        {
            this.sql = sql;
            this.conn = conn;
        }

        /// <summary>
        /// Any exception while building the command, including a null conn, is thrown inside the
        /// try, logged, and turned into a null return.
        /// </summary>
        protected MySql.Data.MySqlClient.MySqlCommand CreateCommand()
        {
            MySql.Data.MySqlClient.MySqlCommand cmd = null;
            try
            {
                cmd = new MySql.Data.MySqlClient.MySqlCommand(this.sql, this.conn.mySqlConnection);
                return cmd;
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e.Message);
                System.Console.WriteLine("MySqlCommand异常");
                return cmd;
            }


        }

        /// <summary>
        /// Same as the parameterless version but uses the given text and connection instead of the
        /// sql and conn properties.
        /// </summary>
        protected MySql.Data.MySqlClient.MySqlCommand CreateCommand(string sql, MySql.Data.MySqlClient.MySqlConnection mySqlConnection)
        {
            MySql.Data.MySqlClient.MySqlCommand cmd = null;
            try
            {
                cmd = new MySql.Data.MySqlClient.MySqlCommand(sql, mySqlConnection);
                return cmd;
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e.Message);
                System.Console.WriteLine("MySqlCommand异常");
                return cmd;
            }


        }
        public abstract object ExecuteSqlCommand();
    }
}

/*
 * Base class for the command types. Each subclass receives sql, conn and args from the caller,
 * builds a MySqlCommand with one of the CreateCommand helpers and runs it in ExecuteSqlCommand,
 * returning whatever object suits its kind. conn must already wrap an open MySqlConnection before
 * ExecuteSqlCommand runs, because nothing in this class opens or closes it.
 */
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using System;
namespace db
{
    /// <summary>
    /// 数据命令抽象类
    /// </summary>
    abstract class AbstractCommand
    {
        /// <summary>
        /// 封装一个Sql语句
        /// </summary>
        public string sql {get;set;}
        /// <summary>
        /// 封装sql语句
        /// </summary>
        public List<string> strs {get;set;}
        /// <summary>
        /// 封装一个数据库连接
        /// </summary>
        public Connection conn {get;set;}
        /// <summary>
        /// 存储过程的参数
        /// </summary>
        public Dictionary<string,string> args {get;set;}
        /// <summary>
        /// 抽象类的构造方法
        /// </summary>
        public AbstractCommand()
        {
            // Both stay null until set through the properties. CreateCommand needs conn set first;
            // otherwise reading conn.mySqlConnection throws, and the helper returns null.
            this.sql = null;
            this.conn = null;
        }
        /// <summary>
        /// 抽象类构造方法
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="conn">数据库连接</param>
        public AbstractCommand(string sql,Connection conn)
        {
            this.sql = sql;
            this.conn = conn;
        }
        /// <summary>
        /// 创建一个Command命令对象
        /// </summary>
        /// <returns>MySqlCommand对象</returns>
        protected  MySqlCommand CreateCommand()
	    {
            MySqlCommand command = null;
            try
            {
                command = new MySqlCommand(this.sql,this.conn.mySqlConnection);
            }
            catch(System.Exception e){
                // Any failure, including a null conn, is only written to the console, so the
                // caller gets null back and must check it before use.
                System.Console.WriteLine(e.Message);
                System.Console.WriteLine("MySqlCommand异常");
            }
          
            return command;
	    }
        /// <summary>
        /// 创建一个Command命令对象
        /// </summary>
        /// <param name="sql">Sql语句</param>
        /// <param name="mySqlConnection">数据库连接</param>
        /// <returns>MySqlCommand对象</returns>
        protected MySqlCommand CreateCommand(string sql, MySqlConnection mySqlConnection)
        {
            MySqlCommand command = null;
            try
            {
                // Unlike the parameterless overload, this one takes the statement and connection
                // from its arguments and ignores the sql and conn properties.
                command = new MySqlCommand(sql, mySqlConnection);
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e.Message);
                System.Console.WriteLine("MySqlCommand异常");
            }

            return command;
        }

        /// <summary>
        /// 由子类去实现
        /// </summary>
        /// <returns>查询结果</returns>
        public abstract object ExecuteSqlCommand();
    }
}

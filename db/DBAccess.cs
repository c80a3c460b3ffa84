using System.Collections.Generic;
using System;
namespace db
{   /// <summary>
    /// 访问数据库的对象
    /// </summary>
    class DBAccess
    {
        /// <summary>
        /// SQL语句
        /// </summary>
        public string sql { get; set; }//sql语句
        
        /// <summary>
        /// 数据库连接
        /// </summary>
        public Connection conn { get; set; }//connection

        /// <summary>
        /// sql语句执行的命令类型
        /// </summary>
        public CommandTypes commType { get; set; }//命令类型

        /// <summary>
        /// 封装一个sql语句
        /// </summary>
        public List<string> strs { get; set; }

        /// <summary>
        /// 存储过程的参数
        /// </summary>
        public Dictionary<string,string> args { get; set; }

        /// <summary>
        /// 构造方法
        /// </summary>
        public DBAccess() //构造方法
        {
            this.sql = null;
            this.conn = null;           
        }
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="conn">数据库连接</param>
        /// <param name="commType">执行的命令类型</param>
        public DBAccess(string sql, Connection conn ,CommandTypes commType)
        {
            this.sql = sql;
            this.conn = conn;
            this.commType = commType;        
       }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="commType">执行的命令类型</param>
        /// <param name="strs">sql语句集合</param>
        public DBAccess( Connection conn, CommandTypes commType,List<string> strs)
        {
            this.sql = null;
            this.conn = conn;
            this.commType = commType;
            this.strs = strs;
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="conn">数据库连接</param>
        /// <param name="commType">执行的命令类型</param>
        /// <param name="args">预处理的数据</param>
        public DBAccess(string sql,Connection conn,CommandTypes commType,Dictionary<string,string> args) 
        {
            this.sql = sql;
            this.conn = conn;
            this.commType = commType;                     
            this.args = args;
        }

        /// <summary>
        /// 执行不是事务的语句,返回值取决与具体的命令类型
        /// </summary>
        /// <returns>执行sql语句的结果</returns>
        public object GetResult()//获取insert和update， delete 和 查询都是执行不是事务的语句
        {           
            object result = null;
            try
            {
                // An unknown enum value gives a null command; the resulting exception is caught
                // below and null is returned.
                AbstractCommand command= SimpleCommandFactory.CreateCommand(this.commType);
                command.sql = this.sql;
                command.conn = this.conn;
                command.args = this.args;
                // Exceptions that reach here are logged and passed on to the caller.
                result = command.ExecuteSqlCommand();
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e.Message);
                throw;
            }
            return result;            
        }

        /// <summary>
        /// 执行事务语句，返回值是一个封装的结果对象
        /// </summary>
        /// <param name="strs">sql语句集合</param>
        /// <returns>执行集合内多个语句的结果</returns>
        public TransactionResult DealTransaction(List<string> strs )
        {
            TransactionResult result = null;
            try
            {
                TransactionCommand command = (TransactionCommand)SimpleCommandFactory.CreateCommand(this.commType);
                command.strs = strs;
                command.conn = conn;
                command.sql = sql;
                // TransactionCommand rethrows on failure, and that is caught here: a failed
                // transaction on a live connection returns a result with flag false.
                result =  (TransactionResult)command.ExecuteSqlCommand();             
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e.Message);    
                // A broken connection passes the exception on, so the caller replaces it.
                if (conn.mySqlConnection.State != System.Data.ConnectionState.Open) throw;
                result = new TransactionResult();
            }
            return result;
        }
    }

    /// <summary>
    /// 枚举出命令类型
    /// </summary>
    enum CommandTypes{QUERYCOMMAND, NOQUERYCOMMAND,SCALARCOMMAND, TRANSACTIONCOMMAND, STOREPROCEDURECOMMAND} 
}

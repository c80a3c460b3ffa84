/*
 * Runs each statement in strs on one connection inside a single MySqlTransaction and commits only
 * after all of them succeed, reporting the outcome as a TransactionResult. On any failure it rolls
 * back, logs and rethrows, so this method never returns a result with flag false. The command and
 * transaction are disposed on every path.
 */
using MySql.Data.MySqlClient;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.Common;

namespace db
{
    /// <summary>
    /// 事务命令
    /// </summary>
    class TransactionCommand:AbstractCommand
    {
        /// <summary>
        /// This property hides the base class strs, and ExecuteSqlCommand reads this one. The list
        /// must therefore be set through a TransactionCommand reference; a value set through
        /// AbstractCommand is not seen.
        /// </summary>
        public List<string> strs{get;set;}
        /// <summary>
        /// 构造方法
        /// </summary>
        public TransactionCommand()
        {
            this.sql = null;
            this.conn = null;
            this.strs = null;
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="conn">数据库连接</param>
        /// <param name="strs">sql语句集合</param>
        public TransactionCommand(string sql, Connection conn, List<string> strs)
            : base(sql, conn)
        {
            this.strs = strs;
        }
       
        /// <summary>
        /// 执行Sql命令
        /// </summary>
        /// <returns>执行结果</returns>
        public override object ExecuteSqlCommand()
        {        
            int lastId = 0;
            //执行事务
            bool flag = true;         
            MySqlCommand command = null;
            MySqlTransaction myTrans = null;
            try
            {
                command = conn.mySqlConnection.CreateCommand();
                myTrans = conn.mySqlConnection.BeginTransaction();
                command.Connection = conn.mySqlConnection;
                command.Transaction = myTrans;

                // A null strs makes Count throw, so the transaction is rolled back. An empty list
                // runs nothing and commits an empty transaction.
                for (int i = 0; i < this.strs.Count(); i++)   //命令
                {
                    command.CommandText = strs[i];
                    command.ExecuteNonQuery();
                    // lastId is overwritten after each statement, so two inserts giving ids 7 and
                    // 8 return 8. An id above Int32.MaxValue makes Convert.ToInt32 throw, which
                    // rolls back the whole transaction.
                    lastId = Convert.ToInt32(command.LastInsertedId);                   
                }          
                myTrans.Commit();
                flag = true;
            }
            catch (System.Exception e)
            {
                try
                {
                    if (myTrans != null)
                    {
                        myTrans.Rollback();
                    }
                }
                catch (MySqlException e1)//数据库连接异常
                {                    
                    if (myTrans.Connection != null)
                    {
                        System.Console.WriteLine(e1.Message+ "事务回滚失败");
                    }    
                }
                flag = false;
                System.Console.WriteLine(e.Message + "事务操作失败");
                throw e;//在向上抛出异常
            }

            finally
            {
                if (command != null) command.Dispose();
                if (myTrans != null) myTrans.Dispose(); 
            }
            TransactionResult transRet = new TransactionResult();
            transRet.result = lastId;
            transRet.flag = flag;
            return transRet;
        }
        
    }

    /// <summary>
    /// 用于封装执行事务返回的结果，可能需要各种各样的数据
    /// </summary>
    public class TransactionResult
    {
        public int result { get; set; }

        public bool flag { get; set; }
    }
}

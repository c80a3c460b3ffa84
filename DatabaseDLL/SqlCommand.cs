/*
 * Runs MySQL statements through command objects chosen by CommandTypes. DBAccess holds the SQL,
 * connection and arguments, asks SimpleCommandFactory for a command, copies its state onto it and
 * calls ExecuteSqlCommand. Query and stored-procedure commands return an open MySqlDataReader, and
 * non-query and scalar commands return a single value. The transaction command runs a list of
 * statements in one MySqlTransaction and reports the last inserted id. BlockingQueue is a
 * thread-safe FIFO over BlockingCollection that logs disposal and completion errors and does not
 * rethrow them.
 */
using MySql.Data.MySqlClient;
using System;
using System.Linq;

namespace DatabaseDLL
{
    //数据连接池
    class BlockingQueue
    {
        private System.Collections.Concurrent.BlockingCollection<object> bQueue;

        public BlockingQueue()
        {
            bQueue = new System.Collections.Concurrent.BlockingCollection<object>(
                new System.Collections.Concurrent.ConcurrentQueue<object>());
        }

        /// <summary>
        /// If the collection is disposed or marked complete for adding, the message is dropped and
        /// only a console line is written.
        /// </summary>
        public void Enqueue(object message)
        {
            try
            {
                bQueue.Add(message);
            }
            catch (ObjectDisposedException ode) { Console.WriteLine(ode.Message + "对象已被释放"); }
            catch (InvalidOperationException ioe) { Console.WriteLine(ioe.Message + "已标记为已完成添加操作或队列未接收该项"); }
        }

        /// <summary>
        /// Take blocks the calling thread until an item arrives. If the collection is disposed or
        /// completed and empty, this returns null instead of throwing, so callers must check for
        /// null.
        /// </summary>
        public object Dequeue()
        {
            object o = null;
            try
            {
                o = bQueue.Take();
            }
            catch (ObjectDisposedException ode) { Console.WriteLine(ode.Message + "对象已被释放"); }
            catch (InvalidOperationException ioe) { Console.WriteLine(ioe.Message + "队列为空，无法获取"); }
            return o;
        }

        /// <summary>
        /// Returns false with item null when no item arrives within the timeout. -1 waits
        /// indefinitely, 0 returns at once, and any other negative value is caught and also
        /// reported as false.
        /// </summary>
        public bool Dequeue(out object item, int millisecondsTimeout)
        {
            bool flag = false;
            try
            {
                flag = bQueue.TryTake(out item, millisecondsTimeout);
            }
            catch (ObjectDisposedException ode)
            {
                Console.WriteLine(ode.Message + "对象已被释放,连接池为空");
                item = null;
                flag = false;
            }
            catch (ArgumentOutOfRangeException aoore)
            {
                Console.WriteLine(aoore.Message + "millisecondsTimeout为-1表无期限超时，不能为非-1的负数");
                item = null;
                flag = false;
            }

            return flag;

        }
        /// <summary>
        /// Counts by enumerating the collection through LINQ, and returns 0 once the collection is
        /// disposed.
        /// </summary>
        public int Count()
        {
            int iCount = 0;
            try { iCount = bQueue.Count(); }
            catch (ObjectDisposedException ode) { Console.WriteLine(ode.Message + "对象已被释放"); }
            return iCount;
        }

    }

    //数据操作实现
    class DBAccess
    {
        public string sql { get; set; }
        public Connection conn { get; set; }
        public CommandTypes commType { get; set; }
        public System.Collections.Generic.List<string> strs { get; set; }
        public System.Collections.Generic.Dictionary<string, string> args { get; set; }


        public DBAccess()
        {
            this.sql = null;
            this.conn = null;
        }


        public DBAccess(string sql, Connection conn, CommandTypes commType)
        {
            this.sql = sql;
            this.conn = conn;
            this.commType = commType;
        }

        public DBAccess(Connection conn, CommandTypes commType, System.Collections.Generic.List<string> strs)
        {
            this.sql = null;
            this.conn = conn;
            this.commType = commType;
            this.strs = strs;
        }

        //存储过程
        public DBAccess(string sql, Connection conn, CommandTypes commType, System.Collections.Generic.Dictionary<string, string> args)
        {
            this.sql = sql;
            this.conn = conn;
            this.commType = commType;
            this.args = args;
        }
        /// <summary>
        /// Builds a fresh command on every call, so repeated calls run the SQL again. strs is not
        /// copied onto the command here, which is why lists of statements go through
        /// DealTransaction. Errors are logged and rethrown.
        /// </summary>
        public object GetResult()
        {

            Object result = null;
            try
            {
                AbstractCommand abCommand = SimpleCommandFactory.CreateCommand(commType);

                abCommand.sql = sql;
                abCommand.conn = conn;
                abCommand.args = args;
                result = abCommand.ExecuteSqlCommand();


            }
            catch (Exception e) { Console.WriteLine(e.Message); throw; }
            return result;
        }


        /// <summary>
        /// Uses the strs argument rather than the strs property. Because of the cast, commType must
        /// be TRANSACTIONCOMMAND; any other value raises an InvalidCastException inside the try
        /// block.
        /// </summary>
        public TransactionResult DealTransaction(System.Collections.Generic.List<string> strs)
        {

            TransactionResult result = null;
            try
            {
                TransactionCommand transactionCommand = (TransactionCommand)SimpleCommandFactory.CreateCommand(commType);
                transactionCommand.strs = strs;
                transactionCommand.conn = conn;
                transactionCommand.sql = sql;
                result = (TransactionResult)transactionCommand.ExecuteSqlCommand();

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                //连接已断开时由调用者释放连接
                if (conn.mySqlConnection.State != System.Data.ConnectionState.Open)
                { throw; }
                // The default instance has result 0 and flag false, which is how a failure is
                // reported while the connection is still open.
                result = new TransactionResult();
            }

            return result;
        }
    }


    //具体数据命令
    class QueryCommand : AbstractCommand
    {
        public override object ExecuteSqlCommand()
        {
            MySqlDataReader myReader = null;
            object o = null;
            try
            {
                // CloseConnection ties the connection to the reader. Whoever consumes the returned
                // MySqlDataReader must close it, and closing it also closes conn.mySqlConnection.
                myReader = CreateCommand(sql, conn.mySqlConnection).ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                o = myReader;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine("ExecuteReader执行异常");
                throw;
            }
            return o;

        }

    }



    class NoQueryCommand : AbstractCommand
    {
        /// <summary>
        /// Returns the boxed affected-row count. A failure is only logged, so a null result signals
        /// the error instead of an exception.
        /// </summary>
        public override object ExecuteSqlCommand()
        {
            Object result = null;
            try
            {
                MySqlCommand cmd = CreateCommand(sql, conn.mySqlConnection);
                result = cmd.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine("ExecuteNonQuery执行异常");

            }
            return result;

        }
    }

    class ScalarCommand : AbstractCommand
    {
        /// <summary>
        /// ExecuteScalar yields null when no row comes back and DBNull when the first column is SQL
        /// NULL. On failure the wrapper connection is disposed before the rethrow, so it cannot be
        /// reused afterwards.
        /// </summary>
        public override object ExecuteSqlCommand()//标量(聚合)首行首列
        {
            Object result = null;
            try
            {
                MySqlCommand cmd = CreateCommand(sql, conn.mySqlConnection);
                result = cmd.ExecuteScalar();

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine("ExecuteScalar执行异常");
                if (conn != null)
                {
                    conn.Dispose();
                }
                throw;
            }
            return result;
        }
    }



    class StoreProcedureCommand : AbstractCommand
    {
        public override object ExecuteSqlCommand()
        {
            Object result = null;
            // There is no try block, so errors propagate directly. The reader is opened without
            // CloseConnection, so closing it leaves the connection open.
            MySqlCommand cmd = CreateCommand(sql, conn.mySqlConnection);
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            if (args != null)
            {
                // Each entry becomes a parameter named by its key with a string value, so keys
                // must match the procedure's parameter names.
                foreach (var arg in args)
                { cmd.Parameters.AddWithValue(arg.Key, arg.Value); }
            }
            result = cmd.ExecuteReader();
            return result;
        }
    }


    class TransactionCommand : AbstractCommand
    {

        public System.Collections.Generic.List<string> strs { get; set; }



        public TransactionCommand()
        {
            this.sql = null;
            this.conn = null;
            this.strs = null;
        }


        public TransactionCommand(string sql, Connection conn, System.Collections.Generic.List<string> strs)
            : base(sql, conn)
        {
            this.strs = strs;
        }

        public override object ExecuteSqlCommand()
        {
            // Only the LastInsertedId after the final statement is kept. For three INSERTs
            // producing ids 7, 8 and 9, the method reports 9. An id above int.MaxValue makes
            // Convert.ToInt32 throw OverflowException, which rolls back the whole batch.
            int result = 0;
            bool flag = true;
            MySqlCommand cmd = null;
            MySqlTransaction transaction = null;
            try
            {

                cmd = conn.mySqlConnection.CreateCommand();
                transaction = conn.mySqlConnection.BeginTransaction();
                cmd.Connection = conn.mySqlConnection;
                cmd.Transaction = transaction;
                for (int i = 0; i < strs.Count(); i++)
                {
                    cmd.CommandText = strs[i];
                    cmd.ExecuteNonQuery();
                    result = Convert.ToInt32(cmd.LastInsertedId);

                }
                transaction.Commit();
                flag = true;

            }
            catch (Exception e)
            {
                try
                {
                    //这里存在一个危险，我们不应该忽视一个不是由程序员控制的异常抛出，如果
                    //在事务正在提交星时候连接断掉，则事务的状态则是未知的。如果它已经被提交了
                    //回滚事务将会抛出异常，这样用户就会知道出了问题
                    if (transaction != null)
                    {
                        transaction.Rollback();
                    }
                }
                catch (MySqlException mex)
                {
                    // A rollback failure is logged only while the transaction still reports a
                    // connection. In either case the original exception is rethrown below.
                    if (transaction.Connection != null)
                    {
                        Console.WriteLine(mex.Message + "事务回滚失败");
                    }
                }
                flag = false;
                Console.WriteLine(e.Message + "事务操作失败");
                throw e;
            }
            finally
            {
                // The command and transaction are disposed on success and on failure alike. The
                // connection stays open and remains the caller's to close.
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (transaction != null)
                {
                    transaction.Dispose();
                }
            }



            // This is reached only after Commit succeeds, so flag is always true here; failures
            // leave through the rethrow above.
            TransactionResult tt = new TransactionResult();
            tt.result = result;
            tt.flag = flag;
            return tt;


        }

    }
    /// <summary>
    /// Holds the last inserted id and whether the batch committed. DealTransaction's default
    /// instance (0, false) marks a failure it absorbed.
    /// </summary>
    public class TransactionResult
    {
        public int result { get; set; }
        public bool flag { get; set; }
    }

}

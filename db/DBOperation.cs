/*
 * Public entry point to the pool. It owns a ConnectionPoolManager whose blocking queue holds open
 * connections. Insert, UpdateTransaction, Query and Display each take a connection under one lock,
 * run their work through DBAccess or a MySqlCommand, and then put one back: the same connection
 * after success, or a freshly opened one when the taken one was disposed or handed out.
 * InitConnPooling must be called first to fill the queue, CheckConnPooling tests and tops up the
 * pool, and DBClose closes whatever is still queued.
 */
using System.Collections.Generic;
using System;
using MySql.Data.MySqlClient;
using System.Data.Common;

namespace db
{
    public class DBOperation
    {   /// <summary>
        /// 拷贝一份连接字符串
        /// </summary>
        private string connectionString;
        /// <summary>
        /// 获取连接的超时时间
        /// </summary>
        private int TIMEOUT;
        /// <summary>
        /// 管理连接池
        /// </summary>
        private ConnectionPoolManager manager;
        /// <summary>
        /// 锁对象
        /// </summary>
        private object objLock;

        /// <summary>
        /// 构造方法 初始化连接字符串，管理连接池的方法以及连接超时时间
        /// </summary>
        /// <param name="connstring">连接字符串</param>
        /// <param name="timeout">获得连接的超时时间</param>
        public DBOperation(string connstring, int timeout)//构造方法
        {
            this.connectionString = connstring;
            // timeout is in milliseconds and is used for every pool take. -1 waits forever, 0 does
            // not wait, and any other negative value makes the take return no connection.
            this.TIMEOUT = timeout;
            this.manager = new ConnectionPoolManager();
            // One lock object per instance, so only calls on the same DBOperation run one at a
            // time. Two instances also fill separate queues.
            this.objLock = new object();
            
        }

        /// <summary>
        /// 初始化连接池
        /// </summary>
        /// <param name="max">最大连接数</param>
        /// <returns>连接池中是否有可用连接</returns>
        public Boolean InitConnPooling(int max) {
            Boolean flag = false;
            if (this.manager == null) {//管理器为空
                return flag;
                
            }else{
                // Returns true when at least one connection opened. Connections that fail to open
                // are dropped, so max 5 with the server down gives false and an empty queue.
                flag = ConnectionPoolManager.InitConnPooling(max, this.connectionString, this.manager.bq);
                return flag;
            }
       }

        /// <summary>
        /// 检查连接池
        /// </summary>
        /// <param name="min">管理的连接池中的最小连接数</param>
        /// <param name="max">管理的连接池中的最大连接数</param>
        public void CheckConnPooling(int min,int max)
        {         
            // Not taken under objLock, so it can run while a data call holds a connection. That
            // connection is outside the queue and is not tested.
            ConnectionPoolManager.CheckConnPooling(min,max, this.connectionString, this.manager.bq);
        }

        /// <summary>
        /// 从连接池中得到一个Connection 如果没有得到出列超时,那么就检查连接池
        /// </summary>
        /// <returns>数据库连接</returns>
        private Connection CreateConnAndGetValidConn() {
            if (this.manager == null ){//管理器为空
                return null;
            }else {
                
                // Example with TIMEOUT 1000 and an empty queue: the first take waits 1 s. Then up
                // to two rounds each check the pool, trying to open 8 connections, and wait
                // another 1 s. The call can therefore last about 3 s plus connection attempts
                // before returning null.
                Connection conn = ConnectionPoolManager.GetConnection(this.TIMEOUT, this.manager.bq);
                // The loop stops as soon as a connection is obtained, so at most three takes are
                // made. The bounds 2 and 10 are fixed here and do not follow the min and max
                // passed to the public CheckConnPooling.
                for (int i = 0; conn == null && i < 2; i++) {
                    System.Console.WriteLine("为从连接池获取连接--------->InsertParkingRecords"+i);
                    ConnectionPoolManager.CheckConnPooling(2, 10, this.connectionString, this.manager.bq);// 检查具体的连接究竟有哪些有问题的连接！！！！！！
                    conn = ConnectionPoolManager.GetConnection(this.TIMEOUT, this.manager.bq);
                }
                return conn;
            }
        }

        /// <summary>
        /// 插入sql语句
        /// </summary>
        /// <param name="strs">事务处理的sql 语句</param>
        /// <returns>执行结果</returns>
        public Boolean Insert(List<string> strs)
        {         
            Boolean result = false;          
            lock (this.objLock) {
                Connection conn = CreateConnAndGetValidConn();//获取连接

                // Null means every take timed out. Nothing is executed and result stays false.
                if (conn == null)
                {
                    System.Console.WriteLine("请检查网络！等待网络修复超时");
                }
                else
                {
                    try
                    {
                        // sql is null because the statements are passed to DealTransaction, which
                        // runs them all in one transaction on conn.
                        DBAccess dba = new DBAccess(null, conn, CommandTypes.TRANSACTIONCOMMAND);
                        TransactionResult queryResult = dba.DealTransaction(strs);
                        // A failed transaction gives flag false and keeps its live connection. A
                        // broken connection throws, and the catch disposes it and adds a new one.
                        result = queryResult.flag;
                        ConnectionPoolManager.ReleaseConnection(conn, this.manager.bq);
                    }
                    catch (Exception e)
                    {
                        // Disposing the connection and adding a replacement keeps the pool size
                        // unchanged when the server can be reached: one connection out, one newly
                        // opened connection in.
                        System.Console.WriteLine(e.Message + "插入失败");
                        if (conn != null)
                        {
                            conn.Dispose();
                        }
                        if (manager == null)
                        {
                            return false;
                        }
                        else
                        {
                            ConnectionPoolManager.AddConnToPooling(1, this.connectionString, this.manager.bq);
                        }

                    }
                }
            }
            // Example: two inserts that both succeed give true. A duplicate-key error on the
            // second rolls both back, and the result is false.
            return result;
        }

        /// <summary>
        /// 更新数据库信息
        /// </summary>
        /// <param name="strs">包含事务处理的语句集合</param>
        /// <returns>执行是否成功</returns>
        public Boolean UpdateTransaction(List<string> strs)
        {
            Boolean result = false; 
            lock (this.objLock) {
                Connection conn = CreateConnAndGetValidConn();//获取连接

                if (conn == null)
                {
                    System.Console.WriteLine("请检查网络！等待网络修复超时");

                }
                else
                {
                    try
                    {
                        // Same steps as Insert with a different failure message, so any list of
                        // statements can be sent here, not only updates.
                        DBAccess dba = new DBAccess(null, conn, CommandTypes.TRANSACTIONCOMMAND);
                        TransactionResult queryResult = dba.DealTransaction(strs);
                        result = queryResult.flag;
                        ConnectionPoolManager.ReleaseConnection(conn, this.manager.bq);
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine(e.Message + "更新事务失败");
                        if (conn != null)
                        {
                            conn.Dispose();
                        }
                        if (manager == null)
                        {
                            return false;
                        }
                        else
                        {
                            ConnectionPoolManager.AddConnToPooling(1, this.connectionString, this.manager.bq);
                        }

                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 查询数据库信息
        /// </summary>
        /// <param name="sql">查询使用的语句</param>
        /// <returns>查询结果</returns>
        public object[] Query(string sql) {
            lock (this.objLock)
            {
                Connection conn = CreateConnAndGetValidConn();//获取连接

                if (conn == null)
                {
                    System.Console.WriteLine("请检查网络！等待网络修复超时");
                }
                else
                {
                    object[] result = null;
                    MySqlDataReader queryResult = null;
                    try
                    {
                        DBAccess dba = new DBAccess(sql, conn, CommandTypes.QUERYCOMMAND);
                        // The reader keeps the connection busy until it is closed, so it must be
                        // closed before the connection returns to the queue, or the next command
                        // on that connection would fail.
                        queryResult = (MySqlDataReader)dba.GetResult();
                        // Only the first row is read. A query returning three rows of four columns
                        // gives a four-element array of the first row, and no rows gives null.
                        if (queryResult.Read())
                        {
                            result = new object[queryResult.FieldCount];
                            // NULL columns come back as DBNull.Value, not as null.
                            queryResult.GetValues(result);
                        }
                        queryResult.Close();
                        ConnectionPoolManager.ReleaseConnection(conn, this.manager.bq);
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine(e.Message);
                        if (conn != null)
                        {
                            conn.Dispose();
                        }
                        // The reader is closed here as well because the failure may occur after
                        // ExecuteReader, for example during Read.
                        if (queryResult != null)
                        {
                            queryResult.Close();
                            queryResult.Dispose();
                        }
                        if (manager == null)
                        {
                            return null;
                        }
                        else
                        {
                            ConnectionPoolManager.AddConnToPooling(1, this.connectionString, this.manager.bq);
                        }
                        // A failed query reaches the caller, unlike no rows, which give null.
                        throw;
                    }
                    return result;
                }
                // Reached only when no connection could be taken, so callers cannot tell this from
                // a query that returned no rows.
                return null;
            }
        }      

        /// <summary>
        /// 查询所有的值
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <returns>数据库操作对象与数据库连接对应用于操作数据库</returns>
        public MySqlDataAdapter Display(string sql) {
            lock (this.objLock)
            {
                MySqlDataAdapter dataAdapter = null;
                Connection conn = CreateConnAndGetValidConn();//获取连接

                if (conn == null)
                {
                    System.Console.WriteLine("请检查网络！等待网络修复超时");                 
                }
                else
                {
                    try
                    {
                        MySqlCommand command = new MySqlCommand(sql, conn.mySqlConnection); //执行查询语句
                        dataAdapter = new MySqlDataAdapter(command);  
                        // The adapter keeps the connection, closed until each Fill opens it, and the
                        // pool gets a new one, so no other caller shares it.
                        conn.Close();
                        ConnectionPoolManager.AddConnToPooling(1, this.connectionString, this.manager.bq);
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine(e.Message);
                        if (conn != null)
                        {
                            conn.Dispose();
                        }
                      
                        if (manager == null)
                        {
                            return null;
                        }
                        else
                        {
                            ConnectionPoolManager.AddConnToPooling(1, this.connectionString, this.manager.bq);
                        }

                    }
                }
                // Null when no connection was available or building the adapter failed. The query
                // itself runs only when the caller fills data from the adapter.
                return dataAdapter;
            }
        }

        /// <summary>
        /// 关闭数据库
        /// </summary>
        public void DBClose() {
            if (this.manager == null)
            {
                return;
            }
            else {
                // Closes only connections waiting in the queue. Those held by a running call or
                // handed to a Display adapter stay open.
                ConnectionPoolManager.CloseAll(this.manager.bq);        
            }
        }      
    }
}

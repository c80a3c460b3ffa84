/*
 * Public facade over the static connection pool: each operation borrows a connection, runs its
 * work through DBAccess, then returns the connection or replaces it. A connection that throws is
 * disposed and one fresh connection is added, so the pool keeps its size. Query instead hands its
 * connection out with the reader and adds a replacement.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;

//定义数据库操作接口
namespace DatabaseDLL
{
    public class DBOperation
    {

        private string connectionString;
        /// <summary>
        /// Milliseconds for each pool wait; one borrow can wait up to three times this, plus pool
        /// checks between waits.
        /// </summary>
        private int TIMEOUT;
        public DBOperation(string connstring,int timeout)
        {
            connectionString = connstring;
            TIMEOUT = timeout;
        }
        public bool InitConnPooling(int max)
        {
            return ConnectionPoolManager.InitConnPooling(max, connectionString);
        }
        /// <summary>
        /// Returns null only after three timed-out waits; the two checks between them use fixed
        /// limits of 2 and 10, so with TIMEOUT 5000 giving up takes at least 15 seconds.
        /// </summary>
        private Connection CreateConnAndGetValidConn()
        {
            Connection conn = ConnectionPoolManager.GetConnection(TIMEOUT);
            for (int i = 0; conn == null && i < 2; i++)
            {
                Console.WriteLine("为从连接池获取连接--------->InsertParkingRecords" + i);
                ConnectionPoolManager.CheckConnPooling(2, 10, connectionString);
                conn = ConnectionPoolManager.GetConnection(TIMEOUT);
            }
            return conn;
        }
        //sql拼接形式，对查找条件无处理限制（如注入攻击）
        public bool Insert(List<string> strs)
        {

            bool flag = false;
            Connection conn = CreateConnAndGetValidConn();
            if (conn == null)
            { Console.WriteLine("请检查网络！等待网络修复超时"); }
            else {
                try
                {

                    DBAccess dba = new DBAccess(null, conn, CommandTypes.TRANSACTIONCOMMAND);

                    // A transaction that reports failure still releases the connection; only an
                    // exception leads to disposal and a replacement.
                    TransactionResult tt = dba.DealTransaction(strs);
                    flag = tt.flag;
                    ConnectionPoolManager.ReleaseConnection(conn);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message + "插入失败");
                    if (conn != null)
                    {
                        conn.Dispose();
                    }
                    ConnectionPoolManager.AddConnToPooling(1, connectionString);
                }
            }
            return flag;

        }

        /// <summary>
        /// Same steps as Insert; only the log text differs.
        /// </summary>
        public bool UpdateTransaction(List<string> strs)
        {

            bool flag = false;
            Connection conn = CreateConnAndGetValidConn();
            if (conn == null)
            { Console.WriteLine("请检查网络！等待网络修复超时"); }
            else {
                try
                {

                    DBAccess dba = new DBAccess(null, conn, CommandTypes.TRANSACTIONCOMMAND);

                    TransactionResult result = dba.DealTransaction(strs);
                    flag = result.flag;
                    ConnectionPoolManager.ReleaseConnection(conn);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message + "更新事务失败");
                    if (conn != null)
                    {
                        conn.Dispose();
                    }

                    ConnectionPoolManager.AddConnToPooling(1, connectionString);
                }
            }

            return flag;

        }

        //sql拼接形式
        public MySqlDataReader Query(string sql)
        {
            MySqlDataReader myRead = null;

            Connection conn = CreateConnAndGetValidConn();
            if (conn == null)
            { Console.WriteLine("请检查网络！等待网络修复超时"); }
            else {
                try
                {

                    DBAccess dba = new DBAccess(sql, conn, CommandTypes.QUERYCOMMAND);

                    // The borrowed connection is never released here; it stays tied to the
                    // returned reader.
                    myRead = (MySqlDataReader)dba.GetResult();
                    //连接随读取器关闭，连接池补充一个连接
                    ConnectionPoolManager.AddConnToPooling(1, connectionString);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    if (conn != null)
                    {
                        conn.Dispose();
                    }
                    ConnectionPoolManager.AddConnToPooling(1, connectionString);
                }
            }
            // Null when no connection could be borrowed or the query threw; errors are not
            // rethrown.
            return myRead;

        }

        /// <summary>
        /// Closes only queued connections, and since the pool is static this empties it for every
        /// DBOperation instance.
        /// </summary>
        public void DBClose()
        {
            ConnectionPoolManager.CloseAll();
        }

    }
}

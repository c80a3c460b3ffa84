/*
 * Keeps one process-wide pool of open MySQL connections in a static BlockingQueue.
 * DatabaseConnPoolFactory opens each connection and marks whether it succeeded, and
 * InitConnPooling enqueues only the successful ones. Callers borrow with GetConnection and either
 * hand the connection back with ReleaseConnection or dispose it and add a replacement.
 * CheckConnPooling drains the connections present, probes each with a count query, replaces
 * failures, and tops the pool up when it falls below a minimum.
 */
using System;
using System.IO;

namespace DatabaseDLL
{
    class ConnectionPoolManager
    {

        /// <summary>
        /// Static, so every DBOperation instance, whatever its connection string, draws from and
        /// refills this same queue.
        /// </summary>
        public static BlockingQueue bq = new BlockingQueue();
        /// <summary>
        /// Adds up to max new connections to whatever is already queued; the result is true when
        /// the queue holds any connection at all, not only new ones.
        /// </summary>
        public static bool InitConnPooling(int max, string connectionString)
        {
            for (int i = 0; i < max; i++)
            {
                Connection conn = DatabaseConnPoolFactory.CreateConnection(connectionString);
                if (conn.mySqlConnFlag == true)
                { bq.Enqueue(conn); }
            }
            if (bq != null && bq.Count() > 0)
            { return true; }
            else { return false; }
        }

        /// <summary>
        /// o starts as null, so the result is null unless Dequeue writes an item into it within the
        /// timeout.
        /// </summary>
        public static Connection GetConnection(int millisecondsTimeout)
        {
            object o = null;
            bq.Dequeue(out o, millisecondsTimeout);
            return (Connection)o;

        }


        public static void RemoveConnection(Connection conn)
        {

            conn.Dispose();

        }

        //连接池重置，在读出所有连接之前使用
        public static void ResetConnPooling(int max, string connectionString)
        {
            CloseAll();
            InitConnPooling(max, connectionString);
        }

        public static void AddConnToPooling(int max, string connectionString)
        {

            InitConnPooling(max, connectionString);

        }

        public static void ReleaseConnection(Connection conn)
        {
            bq.Enqueue(conn);
        }


        /// <summary>
        /// Returns true only when the probe yields a non-null scalar that converts to an int. A
        /// null conn gives false with no replacement, while any exception disposes the connection
        /// and enqueues one new connection in its place, so on false the caller must not release
        /// it.
        /// </summary>
        public static bool CheckConnection(Connection conn, string connectionString)
        {
            bool flag = false;
            try
            {
                // The probe depends on a table named garage; any error from it is treated the same
                // as a dead connection.
                string countsql = "select count(*) from garage";
                if (conn != null)
                {
                    DBAccess dba = new DBAccess(countsql, conn, CommandTypes.SCALARCOMMAND);
                    object o = dba.GetResult();
                    if (o != null)
                    {
                        Convert.ToInt32(o);
                        flag = true;
                        Console.WriteLine("连接测试正常");
                    }
                }

            }
            catch (Exception e)
            {
                if (conn != null)
                {
                    conn.Dispose();
                }
                AddConnToPooling(1, connectionString);
                Console.WriteLine("连接检测失败，重新添加一个连接入队");
                flag = false;
                Console.WriteLine(e.Message);

            }
            return flag;
        }


        public static void CheckConnPooling(int min, int max, string connectionString)
        {
            Connection conn = null;
            // Counted once up front, so only connections present now are probed; replacements
            // added during the loop are not.
            int tmpBqCount = bq.Count();
            if (tmpBqCount == 0)
            {
                Console.WriteLine("请工作人员检查数据库是否开启，网络是否通畅！等待50秒");
            }
            else
            {
                for (int i = 0; i < tmpBqCount; i++)
                {

                    // If nothing arrives within a second, conn is null and CheckConnection returns
                    // false, so nothing is enqueued for it.
                    conn = GetConnection(1000);
                    if (CheckConnection(conn, connectionString))
                    { ReleaseConnection(conn); }

                }
            }
            // Adds max - min, not the shortfall: with min 2 and max 10 it tries to add 8 whether
            // the queue holds 0 or 1.
            if (bq.Count() < min)
            {
                AddConnToPooling(max - min, connectionString);
            }

        }


        /// <summary>
        /// Takes connections with a zero timeout until the count reaches zero and closes them
        /// without disposing; borrowed connections are left as they are.
        /// </summary>
        public static void CloseAll()
        {
            while (bq.Count() > 0)
            {
                Connection conn = GetConnection(0);
                if (conn != null)
                { conn.Close(); }
            }
            Console.WriteLine("所有连接成功关闭！");
        }
    }

    class DatabaseConnPoolFactory
    {



        /// <summary>
        /// Always returns a Connection object; mySqlConnFlag tells whether the open succeeded.
        /// MySQL, timeout, IO and socket errors are logged and recorded as a failure; other
        /// exceptions propagate.
        /// </summary>
        public static Connection CreateConnection(string connectionString)
        {
            MySql.Data.MySqlClient.MySqlConnection mySqlConnection = null;
            Connection conn = new Connection();

            try
            {
                mySqlConnection = new MySql.Data.MySqlClient.MySqlConnection(connectionString);
                mySqlConnection.Open();
                Console.WriteLine(" 连接成功");
                conn.mySqlConnection = mySqlConnection;
                conn.mySqlConnFlag = true;
                conn.state = mySqlConnection.State;

                return conn;
            }
            catch (MySql.Data.MySqlClient.MySqlException ex)
            {
                // Error numbers 0 and 1045 get their own log messages; every case records the
                // failure the same way.
                switch (ex.Number)
                {
                    case 0:
                        {
                            Console.WriteLine("Cannot connect to server.  Contact administrator");
                            conn.mySqlConnFlag = false;
                            conn.state = mySqlConnection.State;
                            return conn;
                        }

                    case 1045:
                        {
                            Console.WriteLine("Invalid username/password, please try again");
                            conn.mySqlConnFlag = false;
                            conn.state = mySqlConnection.State;
                            return conn;
                        }

                    default:
                        {
                            Console.WriteLine("database connection exception, please try again");
                            conn.mySqlConnFlag = false;
                            conn.state = mySqlConnection.State;
                            return conn;
                        }
                }
            }
            catch (TimeoutException te)
            {
                conn.mySqlConnFlag = false;
                conn.state = mySqlConnection.State;
                Console.WriteLine(te.Message);
                return conn;
            }
            catch (IOException e)
            {
                conn.mySqlConnFlag = false;
                conn.state = mySqlConnection.State;
                Console.WriteLine(e.Message);
                return conn;
            }
            catch (System.Net.Sockets.SocketException sse)
            {
                conn.mySqlConnFlag = false;
                conn.state = mySqlConnection.State;
                Console.WriteLine(sse.Message);
                return conn;
            }

        }

    }
}

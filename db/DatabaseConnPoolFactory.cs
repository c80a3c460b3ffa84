/*
 * Opens one MySqlConnection from a connection string and wraps it in a Connection. On success the
 * flag is true and the open connection is attached. On a MySQL, timeout, IO or socket error, the
 * returned Connection has the flag false and no mySqlConnection.
 * ConnectionPoolManager.InitConnPooling checks that flag and drops invalid connections, so for
 * these four exception types a failed open never throws.
 */
using MySql.Data.MySqlClient;
using System;
using System.Net.Sockets;
namespace db
{
    /// <summary>
    /// 创建数据库连接
    /// </summary>
    class DatabaseConnPoolFactory
    {
        /// <summary>
        ///创建一个数据库连接
        /// </summary>
        /// <param name="connectionString">数据库连接字符串(有固定的格式)</param>
        /// <returns>数据库连接</returns>
        public static Connection CreateConnection(string connectionString)//创建连接
        {
            MySqlConnection conn = null;
            Connection connection = new Connection();
            // Exceptions of any type other than the four caught below propagate to the caller.
            try
            {
                conn = new MySqlConnection(connectionString);
                conn.Open();
                System.Console.WriteLine(" 连接成功");
                connection.mySqlConnection = conn;
                connection.mySqlConnFlag = true;
                connection.state = conn.State;
                return connection;
            }
            catch (MySqlException ex)
            {
                // The error number chooses only the console message. Every case returns the same
                // invalid Connection.
                switch (ex.Number)
                {
                    case 0:
                        System.Console.WriteLine("Cannot connect to server.  Contact administrator");
                        connection.mySqlConnFlag = false;
                        // conn.State is copied even though the connection itself is not attached,
                        // so mySqlConnection stays null on every failure path.
                        connection.state = conn.State;
                        return connection;
                    case 1045:
                        System.Console.WriteLine("Invalid username/password, please try again");
                        connection.mySqlConnFlag = false;
                        connection.state = conn.State;
                        return connection;
                    default:
                        System.Console.WriteLine("database connection exception, please try again");
                        connection.mySqlConnFlag = false;
                        connection.state = conn.State;
                        return connection;
                }
            }
            catch (TimeoutException ex)
            {
                connection.mySqlConnFlag = false;
                connection.state = conn.State;
                System.Console.WriteLine(ex.Message);
                return connection;
            }
            catch (System.IO.IOException ex)
            {
                connection.mySqlConnFlag = false;
                connection.state = conn.State;
                System.Console.WriteLine(ex.Message);
                return connection;
            }
            catch (SocketException ex)
            {
                connection.mySqlConnFlag = false;
                connection.state = conn.State;
                System.Console.WriteLine(ex.Message);
                return connection;
            }
           
        }
    }
}

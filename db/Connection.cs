/*
 * Holds one MySqlConnection together with a flag recording whether it opened, and wraps Close and
 * Dispose so that any failure, including a null mySqlConnection, is silently ignored.
 */
using System;
using MySql.Data.MySqlClient;
using System.Data;
namespace db
{
    class Connection
    {
      
         public Connection()
        {
            this.mySqlConnection = null;
            this.mySqlConnFlag = false;

        }
        public MySqlConnection mySqlConnection { get; set; }
        /// <summary>
        /// Set once when the connection is created and not refreshed here, so it can differ from
        /// mySqlConnection.State later.
        /// </summary>
        public ConnectionState state { get; set; }//连接状态
        public Boolean mySqlConnFlag { get; set;}//标志该连接是否有效 如超时或出现异常等 
      
        /// <summary>
        /// 关闭连接
        /// </summary>
        public void Close()
        {
            try
            {
                mySqlConnection.Close();
            }
            catch (System.Exception)
            { 
            
            }

        }
        /// <summary>
        /// 释放连接
        /// </summary>
        public void Dispose() {//释放连接
            try
            {
                mySqlConnection.Dispose();
            }
            catch (System.Exception) { 
            
            }
        }
    }
    
}

using System;
using System.Linq;
using MySql.Data;

namespace db
{
    /// <summary>
    /// 数据库连接池管理
    /// </summary>
    class ConnectionPoolManager
    {
        /// <summary>
        /// 封装了一个数据库连接池
        /// </summary>
        public BlockingQueue bq;
        /// <summary>
        /// 构造方法，封装一个阻塞队列
        /// </summary>
        public ConnectionPoolManager()
        {//构造方法初始化连接池
            this.bq = new BlockingQueue();
          
        }

        /// <summary>
        /// 初始化连接法池
        /// </summary>
        /// <param name="max">最大连接个数</param>
        /// <param name="connectionString">连接字符串</param>
        /// <param name="bq">阻塞队列</param>
        /// <returns>返回连接池是否为空</returns>
        public static bool InitConnPooling(int max,string connectionString, BlockingQueue bq) 
        {  
            //初始化连接池
            for (int i=0 ;i<max; i++)
            {    
                // Connections that fail to open are dropped, so the pool may end up with fewer
                // than max, or even zero.
                Connection connection = DatabaseConnPoolFactory.CreateConnection(connectionString);
                if (connection.mySqlConnFlag) {
                    bq.Enqueue(connection);                
                }         
            }
            // The result reflects the whole queue, including connections that were already there,
            // not only this call's additions.
            if ((bq != null) && (bq.Count() > 0))
            { 
                return true;
            }
            else
            {
                return false;
            }        
        }

        /// <summary>
        /// 从连接池获得一个连接
        /// </summary>
        /// <param name="millisecondsTimeout">超时设定时间</param>
        /// <param name="bq">阻塞队列</param>
        /// <returns>数据库连接</returns>
        public static Connection GetConnection(int millisecondsTimeout, BlockingQueue bq)
        {
            object item = null;
            bq.Dequeue(out item, millisecondsTimeout);
            // Returns null when the wait times out, so callers must check for null.
            return (Connection)item;   
        }

        /// <summary>
        /// 移除一个连接
        /// </summary>
        /// <param name="conn">待移除连接</param>
        public static void RemoveConnection(Connection conn)
        {
                conn.Dispose();
        }

        /// <summary>
        /// 重置连接池
        /// </summary>
        /// <param name="max">最大连接数</param>
        /// <param name="connectionString">连接字符串</param>
        /// <param name="bq">阻塞队列</param>
        public static void ResetConnPooling(int max,string connectionString, BlockingQueue bq) 
        {
            //关闭连接池中所有连接 创建连接池中的全部连接
            CloseAll(bq);
            // Connections that are checked out when the reset runs are not closed and will still
            // be released back into the pool later.
            InitConnPooling(max, connectionString, bq);       
        }

        /// <summary>
        /// 添加一个连接
        /// </summary>
        /// <param name="max">添加最大数</param>
        /// <param name="connectionString">连接字符串</param>
        /// <param name="bq">阻塞队列</param>
        public static void AddConnToPooling(int max,string connectionString, BlockingQueue bq) 
        {
            //创建connection 并添加到队列    
            InitConnPooling(max, connectionString, bq);    
        }
      
        /// <summary>
        /// 释放一个连接
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="bq">阻塞队列</param>
        public static void ReleaseConnection(Connection conn, BlockingQueue bq)
        {//相当于进队列
                bq.Enqueue(conn);                   
           
        }

        /// <summary>
        /// 检查连接
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="connectionString">连接字符串</param>
        /// <param name="bq">阻塞队列</param>
        /// <returns>连接是否可用</returns>
        public static Boolean CheckConnection(Connection conn, string connectionString, BlockingQueue bq)
        {
            Boolean flag = false;
            try
            {
                // This probe query needs a garage table; if the table is missing, every check
                // fails and the pool is rebuilt each time.
                string sql = "select count(*) from garage";
                if (conn != null) { 
                
                    DBAccess dba = new DBAccess(sql, conn, CommandTypes.SCALARCOMMAND);//检测conn的连接状态
                    object queryresult = dba.GetResult();
                        
                    if (queryresult != null)
                    {
                        Convert.ToInt32(queryresult);
                        flag = true;
                        System.Console.WriteLine("连接测试正常");
                    }
                }
            }
            catch (Exception e) { 
                               
                if (conn != null)
                { 
                    conn.Dispose();
                }
                // A replacement is added here, and the caller leaves the disposed connection out.
                AddConnToPooling(1,connectionString, bq);//重新往队列中添加一个正常的连接         
               System.Console.WriteLine("连接检测失败，重新添加一个连接入队");
                flag = false;
                System.Console.WriteLine(e.Message);
            }
            return flag;  
       }

        /// <summary>
        /// 检查队列中的连接
        /// </summary>
        /// <param name="min">最小保证连接数</param>
        /// <param name="max">最大连接池大小</param>
        /// <param name="connectionString">连接字符串</param>
        /// <param name="bq">阻塞队列</param>
        public static void CheckConnPooling(int min,int max,string connectionString, BlockingQueue bq)
        {
            Connection conn = null;
            // The count is taken once, so only connections present at the start are checked.
            // Replacements added during the loop are not checked again.
            int connCount = bq.Count();   //拿出来检测   
            if (connCount == 0){          // 没有连接可以检测         
                System.Console.WriteLine("请工作人员检查数据库是否开启，网络是否通畅！等待50秒");   
            }      
            for (int i = 0; i < connCount; i++) 
            {                          
                // If this times out, conn is null and fails the check, so no null is enqueued.
                conn = GetConnection(1000, bq);      //出队列             
                if (CheckConnection(conn, connectionString, bq))  //检测连接的可用性
                {
                    ReleaseConnection(conn, bq);        //释放连接回到队列， 如果连接失败已另创建一个连接放到队列中
                }

            }            
            if (bq.Count() < min)
            {        
                // This adds max-min connections, not enough to reach min. For example, with min 2
                // and max 10 it adds 8 whatever the current count.
                AddConnToPooling(max-min, connectionString, bq);          
            }          
        }

        /// <summary>
        /// 关闭并释放所有队列中的连接 
        /// </summary>
        /// <param name="bq">阻塞队列</param>
        public static void CloseAll(BlockingQueue bq) 
        {
            while (bq.Count() > 0)
            {
                Connection conn = GetConnection(0, bq);
                // Closes without disposing; each connection's Dispose is never called here.
                if (conn != null) conn.Close();  
            }
            System.Console.WriteLine("所有连接成功关闭！");
        }


  }

}

/*
 * A thread-safe first-in first-out store, a BlockingCollection over a ConcurrentQueue, that holds
 * pooled connections as plain objects. Every method catches the collection's exceptions, writes
 * them to the console and returns a fallback value (null, false or 0) instead of throwing, so
 * callers learn of failure only from those values. The plain Dequeue waits without limit, while
 * the timed Dequeue gives up after the given milliseconds.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
namespace db
{
    /// <summary>
    ///创建一个阻塞对象
    /// </summary>
    class BlockingQueue
    {
        /// <summary>
        ///封装一个BlockingCollection   ,可以创建不是队列的集合 
        ///默认有界和阻塞<br></br>
        ///有界指当队列为满的时候将阻止其他元素的添加，直到队列中留有足够的位置<br></br>
        ///阻塞指当队列为空的时候，如果向队列中获取元素如果还没有获取到元素，将阻塞该线程<br></br>
        ///默认的结构是一个队列 先进先出<br></br>
        /// </summary>
        private BlockingCollection<object> bQueue = new BlockingCollection<object>(new ConcurrentQueue<object>());

        /// <summary>
        /// 入队
        /// </summary>
        /// <param name="message">入队元素</param>
        public void Enqueue(object message) 
        {
            try
            {
                // The collection is built without a capacity, so Add does not wait for space. It
                // fails only once the collection is disposed or marked complete.
                bQueue.Add(message);               
            }
            catch (ObjectDisposedException e)
            {
                Console.WriteLine(e.Message+"对象已被释放");
            }
            catch (InvalidOperationException e)
            {
                Console.WriteLine(e.Message + "已标记为已完成添加操作或队列未接收该项");
            }            
        }

        /// <summary>
        ///出队，会阻塞直到队列中有对象可以移除
        /// </summary>
        /// <returns>队列中的对象，出队列，如果队列为空抛出异常</returns>
        public object Dequeue()
        {
            object message = null;
            try
            { 
                // Take waits until an item arrives. The catches leave message null when the
                // collection is disposed, or is completed and empty.
                message = bQueue.Take();//出队列
               
            }
            catch (ObjectDisposedException e) 
            {
                Console.WriteLine(e.Message+"对象已被释放");
            }
            catch (InvalidOperationException e)
            {
                Console.WriteLine(e.Message+"队列为空，无法获取");
            }
            return message;
        }


        /// <summary>
        /// 出队方法，有超时机制
        /// </summary>
        /// <param name="item">出队对象</param>
        /// <param name="millisecondsTimeout">设定时间</param>
        /// <returns>true 设定时间内成功出队队   , false超过设定时间也未出队列</returns>
        public bool Dequeue(out object item, Int32 millisecondsTimeout)
        {
            bool flag = false;
            try
            {
                // A timeout of 0 returns at once and -1 waits forever. The catches assign item
                // themselves because an out parameter must be set on every path, and TryTake never
                // set it when it threw.
                flag = bQueue.TryTake(out item, millisecondsTimeout);
            }
            catch (ObjectDisposedException e)
            {
                Console.WriteLine(e.Message+"对象已被释放,连接池为空");
                item = null;
                flag = false;          
            }catch(ArgumentOutOfRangeException e) {
                Console.WriteLine(e.Message+"millisecondsTimeout为-1表无期限超时，不能为非-1的负数");
                item = null;
                flag = false;               
            }
            return flag;
        }

        /// <summary>
        /// 查看队列中的对象的个数
        /// </summary>
        /// <returns>队列的长度</returns>
        public int Count() 
        {
            int total = 0;
            try
            {
                // The count is a snapshot. Other threads may add or take items right after it is
                // read, so a loop that runs this many takes can find fewer items.
                total = bQueue.Count();//linq 方法
              
            }catch(ObjectDisposedException e)
            {
                Console.WriteLine(e.Message+"对象已被释放");
            }
            return total;
        }
    }
}

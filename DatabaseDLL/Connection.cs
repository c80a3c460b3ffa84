/*
 * Wraps a MySqlConnection with two settable fields, and gives Close and Dispose that discard every
 * exception, including the one raised when no connection was assigned.
 */
namespace DatabaseDLL
{

    

          

    class Connection
    {
        public MySql.Data.MySqlClient.MySqlConnection mySqlConnection { get; set; }
        /// <summary>
        /// Nothing here refreshes this from mySqlConnection.State; it holds only what callers
        /// assign.
        /// </summary>
        public System.Data.ConnectionState state { get; set; }
        public bool mySqlConnFlag { get; set; }

        public Connection()
        {
            this.mySqlConnection = null;
            this.mySqlConnFlag = false;
        }

        public void Close()
        {
            try
            {
                this.mySqlConnection.Close();
            }
            catch (System.Exception) { }

        }
        public void Dispose()
        {
            try
            {
                this.mySqlConnection.Dispose();
            }
            catch (System.Exception) { };
        }
    }
}

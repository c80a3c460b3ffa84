/*
 * Checks the db.DBOperation variant against the same garage table, using Garage's settings and
 * names. Unlike DatabaseDLL's version, its Query returns only the first row as an object array,
 * and Display returns a MySqlDataAdapter for filling tables. PoolSize reads the private manager
 * field and its bq queue by reflection to count the pooled connections. That count lets the tests
 * check what InitConnPooling, CheckConnPooling and DBClose leave behind. Tests that close the pool
 * reopen it at size 1 to check that a long-running query does not block another call.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using db;
using MySql.Data.MySqlClient;
using Xunit;

namespace Tests
{
    public class DbTests
    {
        private readonly DBOperation operation = new DBOperation(Garage.ConnectionString, 1000);

        /// <summary>
        /// count(*) comes back as a 64-bit integer in the first column of the one row, hence the
        /// cast to long.
        /// </summary>
        private long Count(string name) => (long)operation.Query("select count(*) from garage where name = '" + name + "'")[0];

        private int PoolSize()
        {
            // manager is not public, and bq's Count is called as a method, so both are reached by
            // reflection.
            object manager = typeof(DBOperation).GetField("manager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(operation);
            object queue = manager.GetType().GetField("bq").GetValue(manager);
            return (int)queue.GetType().GetMethod("Count").Invoke(queue, null);
        }

        [Fact]
        public void InitConnPoolingOpensThePoolUnlessTheServerRefuses()
        {
            Assert.True(operation.InitConnPooling(2));
            // Two connections were asked for, and two sit in the pool.
            Assert.Equal(2, PoolSize());
            Assert.False(new DBOperation(Garage.BadPassword, 100).InitConnPooling(2));
        }

        [Fact]
        public void CheckConnPoolingTestsEachConnectionAndTopsUpBelowMin()
        {
            operation.InitConnPooling(1);
            // The server drops the pooled connection: the check replaces it.
            using (var other = new MySqlConnection(Garage.ConnectionString))
            {
                other.Open();
                // The kill is sent from a connection outside the pool, using the id read through
                // operation.
                var kill = new MySqlCommand("kill @id", other);
                kill.Parameters.AddWithValue("@id", operation.Query("select connection_id()")[0]);
                kill.ExecuteNonQuery();
            }
            // With min 2 and max 5, the check leaves 4 connections in the pool.
            operation.CheckConnPooling(2, 5);
            Assert.Equal(4, PoolSize());
            // A query works again, so the killed connection is not the one handed out.
            Assert.NotNull(operation.Query("select 1"));
            // A second check on the healthy pool keeps the count at 4.
            operation.CheckConnPooling(2, 5);
            Assert.Equal(4, PoolSize());
        }

        [Fact]
        public void InsertStoresAllRowsOrNone()
        {
            string a = Garage.NewName(), b = Garage.NewName();
            // A name may be inserted twice, so b gets two rows.
            Assert.True(operation.Insert(Garage.Inserts(a, b, b)));
            Assert.Equal((1, 2), (Count(a), Count(b)));

            string c = Garage.NewName();
            var statements = Garage.Inserts(c);
            statements.Add("insert into no_such_table values (1)");
            // The second statement fails, so no row for c may remain.
            Assert.False(operation.Insert(statements));
            Assert.Equal(0, Count(c));
        }

        [Fact]
        public void UpdateTransactionChangesAllRowsOrReportsFailure()
        {
            string a = Garage.NewName(), b = Garage.NewName(), c = Garage.NewName();
            operation.Insert(Garage.Inserts(a, b));
            Assert.True(operation.UpdateTransaction(Garage.Renames(c, a, b)));
            Assert.Equal(2, Count(c));

            Assert.False(operation.UpdateTransaction(new List<string> { "update no_such_table set x = 1" }));
            Assert.False(new DBOperation(Garage.BadPassword, 100).UpdateTransaction(new List<string> { "update garage set name = name" }));
        }

        [Fact]
        public void QueryReturnsTheFirstRowOrNull()
        {
            string a = Garage.NewName();
            operation.Insert(Garage.Inserts(a, a));
            object[] row = operation.Query("select name, id from garage where name = '" + a + "' order by id");
            // Two rows match, but only the first comes back, with one value per selected column.
            Assert.Equal(2, row.Length);
            Assert.Equal(a, row[0]);
            // No matching row gives null, while a missing table throws MySqlException.
            Assert.Null(operation.Query("select name from garage where name = 'none'"));
            Assert.Throws<MySqlException>(() => operation.Query("select name from no_such_table"));
        }

        [Fact]
        public async Task DisplayFillsATableWithAllRows()
        {
            string a = Garage.NewName(), b = Garage.NewName();
            operation.Insert(Garage.Inserts(a, b));
            var table = new DataTable();
            // Display returns an adapter, and the rows arrive only when Fill runs the query.
            operation.Display("select name from garage where name in ('" + a + "','" + b + "') order by id").Fill(table);
            Assert.Equal(new[] { a, b }, table.Rows.Cast<DataRow>().Select(row => (string)row["name"]));

            // While a slow fill runs, the pool's only other user gets a connection of its own.
            operation.DBClose();
            operation.InitConnPooling(1);
            // sleep(1) keeps the fill's query running for about a second.
            MySqlDataAdapter slow = operation.Display("select sleep(1)");
            Task fill = Task.Run(() => slow.Fill(new DataTable()));
            // The pause lets the fill start its query before Insert asks for a connection.
            Thread.Sleep(300);
            Assert.True(operation.Insert(Garage.Inserts(Garage.NewName())));
            await fill;
        }

        [Fact]
        public void CloseEmptiesThePoolAndTheNextCallRefillsIt()
        {
            operation.InitConnPooling(2);
            operation.DBClose();
            // DBClose leaves no pooled connection, and the Insert after it still succeeds.
            Assert.Equal(0, PoolSize());
            string a = Garage.NewName();
            Assert.True(operation.Insert(Garage.Inserts(a)));
            Assert.Equal(1, Count(a));
        }
    }
}

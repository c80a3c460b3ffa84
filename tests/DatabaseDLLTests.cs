/*
 * Checks DatabaseDLL.DBOperation against a live MariaDB garage table. It covers opening and
 * closing the connection pool, Insert and UpdateTransaction as all-or-nothing batches of
 * statements, and Query, which returns a reader. Garage holds the connection settings and builds
 * the insert and update statements. Each test writes rows under fresh GUID names and reads back
 * only those rows, so rows left by earlier runs or by DbTests do not change what it sees. Several
 * tests close the pool and reopen it at a set size before checking how calls share its
 * connections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseDLL;
using Xunit;

namespace Tests
{
    public static class Garage
    {
        // The one setting for the database: the environment variable GARAGE_DB, else the garage
        // database that start-mariadb.sh makes on this machine.
        public static readonly string ConnectionString = Environment.GetEnvironmentVariable("GARAGE_DB")
            ?? "server=127.0.0.1;user id=garage;password=garage;database=garage";

        /// <summary>
        /// A second password key is appended, and the tests expect the server to refuse this
        /// string.
        /// </summary>
        public static readonly string BadPassword = ConnectionString + ";password=wrong";

        // A name no other test uses, so that tests running side by side keep to their own rows.
        public static string NewName() => Guid.NewGuid().ToString("N");

        /// <summary>
        /// Builds one insert statement per name, in the order given; names from NewName are 32 hex
        /// digits and go inside the quotes as they are.
        /// </summary>
        public static List<string> Inserts(params string[] names) =>
            names.Select(name => "insert into garage (name) values ('" + name + "')").ToList();

        /// <summary>
        /// Builds one update per old name, each renaming every row of that name to the same new
        /// name.
        /// </summary>
        public static List<string> Renames(string to, params string[] names) =>
            names.Select(name => "update garage set name = '" + to + "' where name = '" + name + "'").ToList();
    }

    // The pool of DatabaseDLL is static, so these tests share it and run one after the other.
    public class DatabaseDLLTests
    {
        private readonly DBOperation operation = new DBOperation(Garage.ConnectionString, 1000);

        /// <summary>
        /// In this library Query returns a reader, which is disposed once all its rows have been
        /// read.
        /// </summary>
        private List<string> Names(string where)
        {
            var names = new List<string>();
            using (var reader = operation.Query("select name from garage where " + where + " order by id"))
                while (reader.Read())
                    names.Add(reader.GetString(0));
            return names;
        }

        [Fact]
        public void InitConnPoolingOpensThePoolUnlessTheServerRefuses()
        {
            // Closing first empties the shared pool, so the true result below comes from this call
            // opening it again.
            operation.DBClose();
            // A refused login gives false rather than an exception.
            Assert.False(new DBOperation(Garage.BadPassword, 100).InitConnPooling(2));
            Assert.True(operation.InitConnPooling(2));
        }

        [Fact]
        public void InsertStoresAllRowsOrNone()
        {
            string a = Garage.NewName(), b = Garage.NewName();
            Assert.True(operation.Insert(Garage.Inserts(a, b)));
            Assert.Equal(new[] { a, b }, Names("name in ('" + a + "','" + b + "')"));

            string c = Garage.NewName();
            var statements = Garage.Inserts(c);
            statements.Add("insert into no_such_table values (1)");
            // The second statement fails, and the row from the first must not remain.
            Assert.False(operation.Insert(statements));
            Assert.Empty(Names("name = '" + c + "'"));
        }

        [Fact]
        public void UpdateTransactionChangesAllRowsOrReportsFailure()
        {
            string a = Garage.NewName(), b = Garage.NewName(), c = Garage.NewName();
            operation.Insert(Garage.Inserts(a, b));
            Assert.True(operation.UpdateTransaction(Garage.Renames(c, a, b)));
            Assert.Equal(new[] { c, c }, Names("name = '" + c + "'"));

            // A failing statement and a refused login both give false.
            Assert.False(operation.UpdateTransaction(new List<string> { "update no_such_table set x = 1" }));
            operation.DBClose();
            Assert.False(new DBOperation(Garage.BadPassword, 100).UpdateTransaction(new List<string> { "update garage set name = name" }));
        }

        [Fact]
        public void QueryReadsAllRows()
        {
            string a = Garage.NewName(), b = Garage.NewName();
            operation.Insert(Garage.Inserts(a, b));
            Assert.Equal(new[] { a, b }, Names("name in ('" + a + "','" + b + "')"));

            // The open reader keeps its connection: the pool's only other user gets another one.
            operation.DBClose();
            operation.InitConnPooling(1);
            using (var reader = operation.Query("select name from garage where name = '" + a + "'"))
            {
                // Insert succeeds while the reader is still open on the pool of one, and the
                // reader can still read afterwards.
                Assert.True(operation.Insert(Garage.Inserts(Garage.NewName())));
                Assert.True(reader.Read());
            }
        }

        [Fact]
        public void CloseEmptiesThePoolAndTheNextCallRefillsIt()
        {
            operation.InitConnPooling(2);
            operation.DBClose();
            string a = Garage.NewName();
            // The pool is empty after DBClose, yet Insert succeeds, so the call gets a connection
            // again.
            Assert.True(operation.Insert(Garage.Inserts(a)));
            Assert.Equal(new[] { a }, Names("name = '" + a + "'"));
        }
    }
}

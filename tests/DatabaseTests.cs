/*
 * Exercises the database side of every record class in Records.All over live SQL Server
 * connections: creating and dropping tables, inserting, reading by LowerID and by a WHERE clause,
 * updating, deleting, and the shared RunSqlNonQuery and OpenDbConnection helpers. Most tests reach
 * members by name through Call, New, Set and Get, so one test body serves every class, and each
 * result is cast to TriResult and compared with SUCCESS, NOTFOUND or FAIL. EachOverload drives one
 * operation through five argument shapes in turn on one shared connection, committing any
 * transaction before its check reads the database again.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Xunit;
using static LantaRex.IdLibrary;
using static LantaRex.Tests.Records;

namespace LantaRex.Tests
{
    // Jobs 6 to 12, against the SQL Server stand-in (stubs/SqlServerStandIn/start).
    [Collection("LantaRex")]
    public class DatabaseTests
    {
        // Calls once through each overload: built-in login, connection, connection and transaction
        // (committed after the call), named login, and the full one; then runs check.
        static void EachOverload(SqlConnection conn, TriResult expected, Func<object[], object> call, Action check = null)
        {
            // The numbers only choose an argument shape in the switch below; 6 falls to the
            // default arm, which is the full five-argument form.
            foreach (int form in new[] { 1, 2, 3, 4, 6 })
            {
                // Only forms 3 and 6 pass a transaction, so only they open one; the others leave
                // trans null, and the null-conditional Commit below skips them.
                SqlTransaction trans = form == 3 || form == 6 ? conn.BeginTransaction() : null;
                // The arrays leave out the table name, so callers put it in front with a spread;
                // for example, form 3 for ComputerItem becomes ["ComputerItem", conn, trans].
                object[] args = form switch
                {
                    1 => [],
                    2 => [conn],
                    3 => [conn, trans],
                    4 => [DEFT_DBNAME, DEFT_USERID, DEFT_USERPASSWORD],
                    _ => [conn, trans, DEFT_DBNAME, DEFT_USERID, DEFT_USERPASSWORD],
                };
                // The delegate must return a boxed TriResult for this cast to work. If the assert
                // fails, the transaction is never committed and the test stops here.
                Assert.Equal(expected, (TriResult)call(args));
                // Commit runs before check, so check's reads through conn happen while no
                // transaction is pending on that connection.
                trans?.Commit();
                check?.Invoke();
            }
        }

        /// <summary>
        /// Builds an empty record of the class, copies only LowerIDValue from record, and lets
        /// SqlSelectByLowerId fill in the rest. Callers either compare its Text with the original
        /// or pass NOTFOUND to show that a row is gone.
        /// </summary>
        static object ReadByLowerId(string name, SqlConnection conn, object record, TriResult expected)
        {
            object read = New(name);
            Set(read, "LowerIDValue", Get(record, "LowerIDValue"));
            Assert.Equal(expected, (TriResult)Call(read, "SqlSelectByLowerId", name, conn));
            return read;
        }

        [Theory, MemberData(nameof(All), MemberType = typeof(Records))]
        public void TestDatabase_passes_keeping_and_deleting_its_record(string name)
        {
            // The two runs differ only in the flag, and the second run starts from whatever the
            // first one left in the database.
            Assert.True((bool)Call(TypeOf(name), "TestDatabase", false, DEFT_DBNAME, DEFT_USERID, DEFT_USERPASSWORD));
            Assert.True((bool)Call(TypeOf(name), "TestDatabase", true, DEFT_DBNAME, DEFT_USERID, DEFT_USERPASSWORD));
        }

        [Fact]
        public void Lists_pass_after_their_items_left_tables_behind()
        {
            // Each item's TestDatabase runs with false before the matching list's run, and the
            // list's run must still pass on top of what the item run left behind.
            Assert.True(ComputerItem.TestDatabase(false, DEFT_DBNAME, DEFT_USERID, DEFT_USERPASSWORD));
            Assert.True(ComputerList.TestDatabase(true, DEFT_DBNAME, DEFT_USERID, DEFT_USERPASSWORD));
            Assert.True(PhoneItem.TestDatabase(false, DEFT_DBNAME, DEFT_USERID, DEFT_USERPASSWORD));
            Assert.True(PhoneList.TestDatabase(true, DEFT_DBNAME, DEFT_USERID, DEFT_USERPASSWORD));
        }

        [Theory, MemberData(nameof(All), MemberType = typeof(Records))]
        public void Tables_are_created_and_dropped_through_every_overload(string name)
        {
            Type type = TypeOf(name);
            using SqlConnection conn = Open();
            // This first drop clears any table that an earlier failed run left, and its result is
            // ignored. The second drop must then report NOTFOUND, which shows that a missing table
            // is not reported as FAIL.
            Call(type, "DropTable", name);
            Assert.Equal(TriResult.NOTFOUND, (TriResult)Call(type, "DropTable", name, conn));

            // Each pass creates the table and then drops it, so the table is gone again before the
            // next form. The drop's result is the value EachOverload checks against SUCCESS.
            EachOverload(conn, TriResult.SUCCESS, args =>
            {
                Assert.Equal(TriResult.SUCCESS, (TriResult)Call(type, "CreateTable", [name, .. args]));
                return Call(type, "DropTable", [name, .. args]);
            });
        }

        [Theory, MemberData(nameof(All), MemberType = typeof(Records))]
        public void Records_go_in_change_and_leave_through_every_overload(string name)
        {
            Type type = TypeOf(name);
            using SqlConnection conn = Open();
            // The table is dropped and recreated so the inserts below start on an empty table.
            Call(type, "DropTable", name, conn);
            Assert.Equal(TriResult.SUCCESS, (TriResult)Call(type, "CreateTable", name, conn));

            var records = new List<object>();
            // One fresh sample is inserted per form, and they are kept in order, so records[0] is
            // the one inserted through the no-argument form.
            EachOverload(conn, TriResult.SUCCESS, args =>
            {
                records.Add(Sample(name));
                return Call(records[^1], "InsertRecord", [name, .. args]);
            });
            // Every inserted record is read back by LowerID and must match field for field.
            foreach (object record in records)
                Assert.Equal(Text(record), Text(ReadByLowerId(name, conn, record, TriResult.SUCCESS)));

            object changed = records[0];
            // Each pass gives records[0] a new UpperID and calls UpdateSample before writing, so
            // every form writes a different state. The check then reads back that latest state.
            EachOverload(conn, TriResult.SUCCESS, args =>
            {
                Set(changed, "UpperIDValue", Guid.NewGuid().ToString());
                Call(changed, "UpdateSample");
                return Call(changed, "UpdateRecordByLowerId", [name, .. args]);
            }, () => Assert.Equal(Text(changed), Text(ReadByLowerId(name, conn, changed, TriResult.SUCCESS))));

            int next = 0;
            // next advances only inside check, after the delete has run and been committed, so the
            // five forms delete records[0] to records[4] in turn.
            EachOverload(conn, TriResult.SUCCESS, args => Call(records[next], "DeleteRecordByLowerId", [name, .. args]), () =>
            {
                object deleted = records[next++];
                ReadByLowerId(name, conn, deleted, TriResult.NOTFOUND);
                object children = New(name);
                Set(children, "LowerIDValue", Get(deleted, "LowerIDValue"));
                // Classes whose names end in Item, other than FloorItem, still find subrecords
                // under the deleted LowerID. Lists and FloorItem do not. For example, ComputerItem
                // expects SUCCESS, while ComputerList and FloorItem expect NOTFOUND.
                TriResult expected = name.EndsWith("Item") && name != "FloorItem" ? TriResult.SUCCESS : TriResult.NOTFOUND;
                Assert.Equal(expected, (TriResult)Call(children, "SqlSelectSubrecords", conn));
            });

            object sample = Sample(name);
            // The clause is plain SQL text built from the sample's LowerID. It is passed unchanged
            // to the select and delete calls below.
            string where = "LowerID = '" + Get(sample, "LowerIDValue") + "'";
            // Before the insert, no row matches, and the select must report NOTFOUND rather than
            // FAIL.
            Assert.Equal(TriResult.NOTFOUND, (TriResult)Call(New(name), "SqlSelectByWhere", name, conn, where));
            Assert.Equal(TriResult.SUCCESS, (TriResult)Call(sample, "InsertRecord", name, conn));
            object read = New(name);
            Assert.Equal(TriResult.SUCCESS, (TriResult)Call(read, "SqlSelectByWhere", name, conn, where));
            Assert.Equal(Text(sample), Text(read));
            // Deleting by the same clause must remove the row, the next select must find nothing,
            // and the final drop leaves no table for later tests.
            Assert.Equal(TriResult.SUCCESS, (TriResult)Call(sample, "DeleteRecordByWhere", name, conn, where));
            Assert.Equal(TriResult.NOTFOUND, (TriResult)Call(New(name), "SqlSelectByWhere", name, conn, where));
            Assert.Equal(TriResult.SUCCESS, (TriResult)Call(type, "DropTable", name, conn));
        }

        [Theory, MemberData(nameof(All), MemberType = typeof(Records))]
        public void Null_connection_or_transaction_is_refused(string name)
        {
            Type type = TypeOf(name);
            object record = Sample(name);
            using SqlConnection conn = Open();
            // The three shapes are a null connection alone, a null connection and transaction, and
            // an open connection with a null transaction. Each one must make every method below
            // return FAIL.
            object[][] refused = [[name, null], [name, null, null], [name, conn, null]];
            foreach (object[] args in refused)
            {
                Assert.Equal(TriResult.FAIL, (TriResult)Call(type, "CreateTable", args));
                Assert.Equal(TriResult.FAIL, (TriResult)Call(type, "DropTable", args));
                Assert.Equal(TriResult.FAIL, (TriResult)Call(record, "InsertRecord", args));
                Assert.Equal(TriResult.FAIL, (TriResult)Call(record, "UpdateRecordByLowerId", args));
                Assert.Equal(TriResult.FAIL, (TriResult)Call(record, "DeleteRecordByLowerId", args));
                // DeleteRecordByWhere takes its clause after the connection arguments, so the
                // clause is appended.
                Assert.Equal(TriResult.FAIL, (TriResult)Call(record, "DeleteRecordByWhere", [.. args, "LowerID = 'x'"]));
            }
        }

        [Fact]
        public void RunSqlNonQuery_tells_success_missing_and_failure()
        {
            using SqlConnection conn = Open();
            // The result is ignored, so a probe table left over from a failed run is removed and
            // the CREATE does not fail.
            RunSqlNonQuery("DROP TABLE dbo.RunSqlProbe", conn);
            Assert.Equal(TriResult.SUCCESS, RunSqlNonQuery("CREATE TABLE RunSqlProbe(n int)", conn));

            // A statement that fails inside a transaction leaves the transaction going.
            SqlTransaction trans = conn.BeginTransaction();
            // Dropping a missing table gives NOTFOUND, putting 'x' into an int column gives FAIL,
            // and a valid insert still succeeds on the same transaction.
            Assert.Equal(TriResult.NOTFOUND, RunSqlNonQuery("DROP TABLE dbo.RunSqlMissing", conn, trans));
            Assert.Equal(TriResult.FAIL, RunSqlNonQuery("INSERT INTO RunSqlProbe (n) Values ('x')", conn, trans));
            Assert.Equal(TriResult.SUCCESS, RunSqlNonQuery("INSERT INTO RunSqlProbe (n) Values (1)", conn, trans));
            trans.Commit();

            // The cast chooses the overload that takes a connection for this null argument.
            Assert.Equal(TriResult.FAIL, RunSqlNonQuery("SELECT 1", (SqlConnection)null));
            Assert.Equal(TriResult.FAIL, RunSqlNonQuery("SELECT 1", conn, null));
            // A named login to a database that does not exist gives FAIL, not NOTFOUND.
            Assert.Equal(TriResult.FAIL, RunSqlNonQuery("DELETE FROM RunSqlProbe WHERE n = 1", "NoSuchDatabase", DEFT_USERID, DEFT_USERPASSWORD));
            // The one-argument form drops the probe table through the built-in login, so the
            // named-login drop that follows finds the table already gone.
            Assert.Equal(TriResult.SUCCESS, RunSqlNonQuery("DROP TABLE dbo.RunSqlProbe"));
            Assert.Equal(TriResult.NOTFOUND, RunSqlNonQuery("DROP TABLE dbo.RunSqlProbe", DEFT_DBNAME, DEFT_USERID, DEFT_USERPASSWORD));
        }

        [Fact]
        public void OpenDbConnection_to_a_missing_database_gives_null()
        {
            // Opening a database that does not exist returns null instead of a connection.
            Assert.Null(OpenDbConnection(null, "NoSuchDatabase", DEFT_USERID, DEFT_USERPASSWORD));
        }
    }
}

// Runs each record class's own self-test, in memory and against the database
// (start the SQL Server stand-in first: stubs/SqlServerStandIn/start).
using System;
using LantaRex;

// The same IdLibrary default database and login feed every database test, and each TestDatabase
// call gets true as its first argument.
string db = IdLibrary.DEFT_DBNAME, user = IdLibrary.DEFT_USERID, password = IdLibrary.DEFT_USERPASSWORD;
var results = new (string name, Func<bool> tester, Func<bool> testDatabase)[]
{
    ("ComputerItem", ComputerItem.Tester, () => ComputerItem.TestDatabase(true, db, user, password)),
    ("ComputerList", ComputerList.Tester, () => ComputerList.TestDatabase(true, db, user, password)),
    ("PersonItem", PersonItem.Tester, () => PersonItem.TestDatabase(true, db, user, password)),
    ("PhoneItem", PhoneItem.Tester, () => PhoneItem.TestDatabase(true, db, user, password)),
    ("PhoneList", PhoneList.Tester, () => PhoneList.TestDatabase(true, db, user, password)),
    ("FloorItem", FloorItem.Tester, () => FloorItem.TestDatabase(true, db, user, password)),
};
foreach (var (name, tester, testDatabase) in results)
{
    // Both tests always run, in-memory first, even when one fails, so each output line reports the
    // two results independently.
    bool inMemory = tester();
    bool database = testDatabase();
    Console.WriteLine($"{name}: Tester={inMemory} TestDatabase={database}");
}

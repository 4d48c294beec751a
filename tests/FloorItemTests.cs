/*
 * Checks that FloorItem carries its OfficeList of OfficeItem children both through the XML file
 * written by Tester and through the database. Each update overload must rewrite the stored office
 * names, and deleting the floor must also remove its office rows. Names flattens a floor's offices
 * into their names, in list order, for comparison.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static LantaRex.IdLibrary;

namespace LantaRex.Tests
{
    // FloorItem keeps its offices in OfficeList and OfficeItem.
    [Collection("LantaRex")]
    public class FloorItemTests
    {
        static string[] Names(FloorItem floor) => floor.OfficesValue.TheListValue.Select(office => office.NameValue).ToArray();

        [Fact]
        public void Xml_file_holds_the_three_offices()
        {
            Assert.True(FloorItem.Tester());
            // Tester leaves testFloor.xml in the working directory, and the file must name "aaa"
            // exactly three times.
            Assert.Equal(3, Regex.Matches(File.ReadAllText("testFloor.xml"), "<NameValue>aaa</NameValue>").Count);

            var floor = new FloorItem();
            Assert.True(floor.ReadFile("testFloor.xml"));
            Assert.Equal(new[] { "aaa", "aaa", "aaa" }, Names(floor));
            // The IDs form a chain: the floor's LowerID is the list's UpperID, and the list's
            // LowerID is each office's UpperID.
            Assert.Equal(floor.LowerIDValue, floor.OfficesValue.UpperIDValue);
            Assert.All(floor.OfficesValue.TheListValue, office => Assert.Equal(floor.OfficesValue.LowerIDValue, office.UpperIDValue));
        }

        [Fact]
        public void Offices_are_stored_changed_and_deleted_with_their_floor()
        {
            using SqlConnection conn = Records.Open();
            FloorItem.DropTable("FloorItem", conn);
            Assert.Equal(TriResult.SUCCESS, FloorItem.CreateTable("FloorItem", conn));
            FloorItem floor = FloorItem.BuildSample(Guid.NewGuid().ToString(), 1);
            Assert.Equal(TriResult.SUCCESS, floor.InsertRecord("FloorItem", conn));

            // Loads a fresh floor by LowerID each time, so every check sees the stored state
            // rather than the in-memory floor.
            FloorItem Read()
            {
                var read = new FloorItem { LowerIDValue = floor.LowerIDValue };
                Assert.Equal(TriResult.SUCCESS, read.SqlSelectByLowerId("FloorItem", conn));
                return read;
            }
            Assert.Equal(new[] { "aaa", "aaa", "aaa" }, Names(Read()));

            var updates = new Func<TriResult>[]
            {
                () => floor.UpdateRecordByLowerId("FloorItem"),
                () => floor.UpdateRecordByLowerId("FloorItem", conn),
                () =>
                {
                    using SqlTransaction trans = conn.BeginTransaction();
                    // The transaction is committed whatever the update returned, and the result is
                    // passed on for the assert.
                    TriResult result = floor.UpdateRecordByLowerId("FloorItem", conn, trans);
                    trans.Commit();
                    return result;
                },
                () => floor.UpdateRecordByLowerId("FloorItem", DEFT_DBNAME, DEFT_USERID, DEFT_USERPASSWORD),
            };
            // Before each overload, the names become "office 0" through "office 3". If a read
            // still shows the previous name, that overload did not write the offices.
            for (int i = 0; i < updates.Length; i++)
            {
                foreach (OfficeItem office in floor.OfficesValue.TheListValue)
                    office.NameValue = "office " + i;
                Assert.Equal(TriResult.SUCCESS, updates[i]());
                Assert.All(Names(Read()), officeName => Assert.Equal("office " + i, officeName));
            }

            Assert.Equal(TriResult.SUCCESS, floor.DeleteRecordByLowerId("FloorItem", conn));
            Assert.Equal(TriResult.NOTFOUND, new FloorItem { LowerIDValue = floor.LowerIDValue }.SqlSelectByLowerId("FloorItem", conn));
            // After the floor is deleted, no OfficeList remains under the floor's LowerID, and no
            // offices remain under the list's LowerID.
            Assert.Equal(TriResult.NOTFOUND, new OfficeList().SqlSelectByWhere("OfficeList", conn, "UpperID = '" + floor.LowerIDValue + "'"));
            Assert.Equal(TriResult.NOTFOUND, new OfficeList { LowerIDValue = floor.OfficesValue.LowerIDValue }.SqlSelectSubrecords(conn));
            Assert.Equal(TriResult.SUCCESS, FloorItem.DropTable("FloorItem", conn));
        }
    }
}

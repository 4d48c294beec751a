/*
 * Runs each record class in Records.All through in-memory checks: copy construction and Reset,
 * constructors that take every field, text and log output at different log levels, and the XML
 * file and string round trip, plus the class's own Tester. Text gives the field-by-field form that
 * is compared throughout. The logging checks read LogFixture.Memory, so log lines from these calls
 * must reach that memory target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NLog;
using Xunit;
using static LantaRex.Tests.Records;

namespace LantaRex.Tests
{
    // Jobs 1 and 3 to 5 for each record class, in memory and on disk.
    [Collection("LantaRex")]
    public class RecordTests
    {
        [Theory, MemberData(nameof(All), MemberType = typeof(Records))]
        public void Copy_matches_and_Reset_clears_only_the_copy(string name)
        {
            object sample = Sample(name);
            string before = Text(sample);
            // The copy is built from the sample by the copy constructor. Calling Reset on it must
            // make it equal to a newly built record while leaving the sample's text unchanged.
            object copy = New(name, sample);
            Assert.Equal(before, Text(copy));

            Call(copy, "Reset");
            Assert.Equal(Text(New(name)), Text(copy));
            Assert.Equal("00000000-0000-0000-0000-000000000000", Get(copy, "LowerIDValue"));
            Assert.Equal(before, Text(sample));
        }

        [Fact]
        public void Constructors_with_every_field_set_them()
        {
            var computer = new ComputerItem("u1", "l1", 8, 2, "os");
            Assert.Equal(("u1", "l1", 8, 2, "os"),
                (computer.UpperIDValue, computer.LowerIDValue, computer.RamValue, computer.CpuValue, computer.OsVersionValue));
            var person = new PersonItem("u2", "l2", "name", "e7");
            Assert.Equal(("u2", "l2", "name", "e7"), (person.UpperIDValue, person.LowerIDValue, person.NameValue, person.EmployeeIDValue));
            var phone = new PhoneItem("u3", "l3", "maker", "s9");
            Assert.Equal(("u3", "l3", "maker", "s9"),
                (phone.UpperIDValue, phone.LowerIDValue, phone.ManufacturerValue, phone.SerialNumberValue));

            // The lists keep a list of their own, holding the caller's items.
            var computers = new List<ComputerItem> { computer };
            // CurIdx 0 points at the one item passed in, and Same shows that the list keeps that
            // instance rather than a copy of it.
            var computerList = new ComputerList("u4", "l4", computers, 0, "head");
            computers.Clear();
            Assert.Equal(("u4", "l4", 0, "head"),
                (computerList.UpperIDValue, computerList.LowerIDValue, computerList.CurIdxValue, computerList.HeaderValue));
            Assert.Same(computer, computerList.GetCurrentItem());
            var phones = new List<PhoneItem> { phone };
            var phoneList = new PhoneList("u5", "l5", phones, 0, "head");
            phones.Clear();
            Assert.Equal(("u5", "l5", 0, "head"), (phoneList.UpperIDValue, phoneList.LowerIDValue, phoneList.CurIdxValue, phoneList.HeaderValue));
            Assert.Same(phone, phoneList.GetCurrentItem());

            var offices = OfficeList.BuildSample("l6", 2);
            // The floor holds a different OfficeList object, but each office keeps the same
            // UpperID, LowerID and name, in the same order.
            var floor = new FloorItem("u6", "l6", offices);
            Assert.Equal(("u6", "l6"), (floor.UpperIDValue, floor.LowerIDValue));
            Assert.NotSame(offices, floor.OfficesValue);
            Assert.Equal(offices.TheListValue.ConvertAll(o => (o.UpperIDValue, o.LowerIDValue, o.NameValue)),
                floor.OfficesValue.TheListValue.ConvertAll(o => (o.UpperIDValue, o.LowerIDValue, o.NameValue)));
        }

        [Theory, MemberData(nameof(All), MemberType = typeof(Records))]
        public void Description_follows_the_log_level(string name)
        {
            Type type = TypeOf(name);
            object sample = Sample(name);
            string lowerId = Get(sample, "LowerIDValue"), upperId = Get(sample, "UpperIDValue");

            Assert.Contains(lowerId, Text(sample));
            // At Warn, the short form includes the UpperID. At Debug and Trace, both forms return
            // an empty string, so the output depends on which levels the logger has enabled.
            Assert.Contains(upperId, (string)Call(sample, "LogitLToString", LogLevel.Warn, "  ", "short:"));
            Assert.Equal("", Call(sample, "LogitToString", LogLevel.Debug, "", "off:"));
            Assert.Equal("", Call(sample, "LogitLToString", LogLevel.Trace, "", "off:"));
            // ToStringP gives "null" for null and otherwise the same text as ToString.
            Assert.Equal("null", Call(type, "ToStringP", (object)null));
            Assert.Equal(sample.ToString(), Call(type, "ToStringP", sample));
            Assert.Contains(lowerId, sample.ToString());

            // Clearing the memory target means only the three calls below are inspected.
            LogFixture.Memory.Logs.Clear();
            Call(sample, "Logit", LogLevel.Info, "", "logged:");
            Call(sample, "LogitL", LogLevel.Error, "", "short logged:");
            Call(sample, "Logit", LogLevel.Debug, "", "not logged:");
            Assert.Contains(LogFixture.Memory.Logs, line => line.Contains("logged:") && line.Contains(lowerId));
            Assert.Contains(LogFixture.Memory.Logs, line => line.Contains("short logged:") && line.Contains(upperId));
            Assert.DoesNotContain(LogFixture.Memory.Logs, line => line.Contains("not logged:"));
        }

        [Theory, MemberData(nameof(All), MemberType = typeof(Records))]
        public void Xml_file_round_trip_keeps_every_value(string name)
        {
            object sample = Sample(name);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            // The unique temp path keeps parallel classes and repeated runs from sharing a file.
            Assert.True((bool)Call(sample, "WriteFile", file));

            object read = New(name);
            Assert.True((bool)Call(read, "ReadFile", file));
            Assert.Equal(Text(sample), Text(read));
            // FromXML returns the parsed record, and it must match the sample just as the file
            // read does.
            Assert.Equal(Text(sample), Text(Call(read, "FromXML", Call(sample, "ToXML"))));

            // A missing file and an empty file both make ReadFile return false, and an empty
            // string makes FromXML return null.
            Assert.False((bool)Call(read, "ReadFile", file + ".missing"));
            File.WriteAllText(file, "");
            Assert.False((bool)Call(read, "ReadFile", file));
            Assert.Null(Call(read, "FromXML", ""));
            // Assert.Throws matches the exact type, so FromXML must throw Exception itself, not a
            // subclass of it.
            Assert.Throws<Exception>(() => Call(read, "FromXML", "<NotThisClass/>"));
            // None of the failed reads changed read's values.
            Assert.Equal(Text(sample), Text(read));
            File.Delete(file);
        }

        [Theory, MemberData(nameof(All), MemberType = typeof(Records))]
        public void Tester_passes(string name)
        {
            Assert.True((bool)Call(TypeOf(name), "Tester"));
        }
    }
}

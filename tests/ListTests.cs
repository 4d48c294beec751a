/*
 * Tests ComputerList and PhoneList. AddItem stores a linked copy rather than the caller's item,
 * indexers and Get and Remove calls return null or false outside the bounds, enumeration follows
 * insertion order, and each Find/Get pair locates the first child whose field matches. The first
 * two tests use dynamic and name-based helpers so one body serves both lists; the last two build
 * the lists directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using NLog;
using Xunit;
using static LantaRex.Tests.Records;

namespace LantaRex.Tests
{
    // Jobs 1 to 3 for ComputerList and PhoneList: the link to their children and the collection methods.
    [Collection("LantaRex")]
    public class ListTests
    {
        [Theory, InlineData("ComputerList"), InlineData("PhoneList")]
        public void AddItem_links_a_copy_of_the_child(string name)
        {
            dynamic list = New(name);
            list.LowerIDValue = Guid.NewGuid().ToString();
            // The child comes from the matching item class; for example, "PhoneList" becomes
            // "PhoneItem".
            object child = Sample(name.Replace("List", "Item"));
            string childUpperId = Get(child, "UpperIDValue");

            list.AddItem((dynamic)child);
            object stored = list.GetItem(0);
            // The stored copy takes the list's LowerID as its UpperID, while the caller's child
            // keeps the UpperID it had.
            Assert.NotSame(child, stored);
            Assert.Equal(list.LowerIDValue, Get(stored, "UpperIDValue"));
            Assert.Equal(childUpperId, Get(child, "UpperIDValue"));
            Assert.Contains(Get(child, "LowerIDValue"), Text(list));
            // The short form names the list's LowerID on its own line and as the child's UpperID.
            string shortForm = list.LogitLToString(LogLevel.Info, "", "short:");
            // Exactly two matches are expected: the list's own line and the child's UpperID.
            Assert.Equal(2, Regex.Matches(shortForm, (string)list.LowerIDValue).Count);
        }

        [Theory, InlineData("ComputerList"), InlineData("PhoneList")]
        public void Collection_methods_keep_to_the_bounds(string name)
        {
            dynamic list = Sample(name); // three children, CurIdx 1
            // The indexer and GetItem read the same positions, so mixing them here covers both.
            object first = list.GetItem(0), second = list[1], third = list.GetItem(2);
            Assert.Equal(3, (int)list.GetCount());
            Assert.Null(list.GetItem(-1));
            Assert.Null(list.GetItem(3));
            Assert.Null(list[3]);
            Assert.Same(second, list.GetCurrentItem());

            var seen = new List<object>();
            IEnumerator items = list.GetEnumerator();
            while (items.MoveNext())
                seen.Add(items.Current);
            Assert.Equal(new[] { first, second, third }, seen);

            // Writing to index 5, which is past the end, adds nothing, and writing to index 2
            // replaces the third child; the count stays 3. The list is now [first, second, first].
            list[5] = list[0];
            list[2] = list[0];
            Assert.Equal(3, (int)list.GetCount());
            Assert.Same(first, list[2]);

            // RemoveAt returns false for 3 and -1. Removing index 0 leaves [second, first].
            Assert.False((bool)list.RemoveAt(3));
            Assert.False((bool)list.RemoveAt(-1));
            Assert.True((bool)list.RemoveAt(0));
            Assert.Equal(2, (int)list.GetCount());
            // CurIdx is not shifted by the removal, so index 1 now holds first.
            Assert.Same(first, list.GetCurrentItem()); // CurIdx stays 1
            list.CurIdxValue = 2;
            // With two children, index 2 is past the end, so GetCurrentItem gives null rather than
            // throwing.
            Assert.Null(list.GetCurrentItem());
        }

        [Fact]
        public void ComputerList_finds_by_each_field()
        {
            // Every child is built with UpperID "x", and AddItem replaces it with the list's
            // LowerID "parent". That is why "parent" is found at index 0 and "x" is not found at
            // all.
            var list = new ComputerList("u", "parent", new List<ComputerItem>(), -1, "h");
            list.AddItem(new ComputerItem("x", "l1", 8, 2, "os1"));
            list.AddItem(new ComputerItem("x", "l2", 16, 4, "os2"));
            list.AddItem(new ComputerItem("x", "l3", 16, 4, "os2"));

            Assert.Equal((0, list[0]), (list.FindUpperID("parent"), list.GetUpperID("parent")));
            // l2 and l3 share 16, 4 and os2, and the earlier index, 1, is returned.
            Assert.Equal((1, list[1]), (list.FindLowerID("l2"), list.GetLowerID("l2")));
            Assert.Equal((1, list[1]), (list.FindRam(16), list.GetRam(16)));
            Assert.Equal((1, list[1]), (list.FindCpu(4), list.GetCpu(4)));
            Assert.Equal((1, list[1]), (list.FindOsVersion("os2"), list.GetOsVersion("os2")));

            Assert.Equal((-1, (ComputerItem)null), (list.FindUpperID("x"), list.GetUpperID("x")));
            // "L2" is not found, so LowerID matching is case-sensitive.
            Assert.Equal((-1, (ComputerItem)null), (list.FindLowerID("L2"), list.GetLowerID("L2")));
            Assert.Equal((-1, (ComputerItem)null), (list.FindRam(2), list.GetRam(2)));
            Assert.Equal((-1, (ComputerItem)null), (list.FindCpu(8), list.GetCpu(8)));
            Assert.Equal((-1, (ComputerItem)null), (list.FindOsVersion("os3"), list.GetOsVersion("os3")));
        }

        [Fact]
        public void PhoneList_finds_by_each_field()
        {
            var list = new PhoneList("u", "parent", new List<PhoneItem>(), -1, "h");
            list.AddItem(new PhoneItem("x", "l1", "m1", "s1"));
            list.AddItem(new PhoneItem("x", "l2", "m2", "s2"));
            list.AddItem(new PhoneItem("x", "l3", "m2", "s2"));

            Assert.Equal((0, list[0]), (list.FindUpperID("parent"), list.GetUpperID("parent")));
            Assert.Equal((1, list[1]), (list.FindLowerID("l2"), list.GetLowerID("l2")));
            // m2 and s2 appear in two children, and the first one, index 1, is returned.
            Assert.Equal((1, list[1]), (list.FindManufacturer("m2"), list.GetManufacturer("m2")));
            Assert.Equal((1, list[1]), (list.FindSerialNumber("s2"), list.GetSerialNumber("s2")));

            Assert.Equal((-1, (PhoneItem)null), (list.FindUpperID("x"), list.GetUpperID("x")));
            Assert.Equal((-1, (PhoneItem)null), (list.FindLowerID("L2"), list.GetLowerID("L2")));
            Assert.Equal((-1, (PhoneItem)null), (list.FindManufacturer("m3"), list.GetManufacturer("m3")));
            Assert.Equal((-1, (PhoneItem)null), (list.FindSerialNumber("s3"), list.GetSerialNumber("s3")));
        }
    }
}

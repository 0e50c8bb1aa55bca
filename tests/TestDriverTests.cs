/*
 * Checks the Test drivers. Default reads a counter that rises by one on each read and refuses
 * writes. GroupNet opens only when its Name is a key in its IPList. The last test checks how
 * GetIPS parses that list, skipping bad entries and stopping at a repeated name.
 */
using System.Collections.Generic;
using Xunit;
using Zenrolor.Equips;
using Zenrolor.Equips.Connection.GroupNet;

namespace Tests
{
    public class TestDriverTests
    {
        private static Zenrolor.Equip.ConfigInfo.Test.GroupNet.Equip GroupNet(string name, string ipList)
        {
            return new Zenrolor.Equip.ConfigInfo.Test.GroupNet.Equip { Name = name, Main = new Main { ConnType = new ConnType { IPList = ipList } } };
        }

        [Fact]
        public void DefaultCountsOneUpOnEachRead()
        {
            var equip = new Zenrolor.Equip.ConfigInfo.Test.Default.Equip { Name = "test", Main = new Main() };
            object[] buff;
            Assert.True(equip.Open());
            Assert.True(equip.Read("0", 0, 5, out buff));
            // Although len is 5, buff holds a single value: the counter, which starts at 1.
            Assert.Equal(new object[] { 1 }, buff);
            equip.Read("0", 0, 5, out buff);
            Assert.Equal(new object[] { 2 }, buff);
            Assert.False(equip.Write(0, 0, new object[] { 1 }));
            equip.Close();
        }

        [Fact]
        public void GroupNetOpensOnlyForANameInItsIPList()
        {
            var equip = GroupNet("b", "a:host-a;b:host-b");
            object[] buff;
            Assert.True(equip.Open());
            Assert.True(equip.Read("0", 0, 1, out buff));
            Assert.Equal(new object[] { 1 }, buff);
            Assert.False(equip.Write(0, 0, new object[] { 1 }));
            equip.Close();
            // "c" is not a key in the list, so Open fails.
            Assert.False(GroupNet("c", "a:host-a;b:host-b").Open());
        }

        [Fact]
        public void GroupNetIPListSkipsBadEntriesAndStopsAtARepeatedName()
        {
            Dictionary<string, string> ips = GroupNet("a", "a:host-a;;no-colon;b:host-b;a:again;c:host-c").GetIPS();
            // The empty entry and "no-colon" are skipped. Parsing stops at the second "a", so "c"
            // never enters the map.
            Assert.Equal(new Dictionary<string, string> { { "a", "host-a" }, { "b", "host-b" } }, ips);
        }
    }
}

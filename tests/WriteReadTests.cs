/*
 * Checks the WriteRead driver as a store keyed by block and address. Written values read back at
 * their addresses, with null everywhere else. Both Open and Close empty the store.
 */
using Xunit;
using Zenrolor.Equips;

namespace Tests
{
    public class WriteReadTests
    {
        private static Zenrolor.Equip.ConfigInfo.WriteRead.Default.Equip Open()
        {
            var equip = new Zenrolor.Equip.ConfigInfo.WriteRead.Default.Equip { Name = "wr", Main = new Main() };
            Assert.True(equip.Open());
            return equip;
        }

        [Fact]
        public void WrittenValuesReadBackAtTheirAddresses()
        {
            var equip = Open();
            // Stores "a" at address 10 and 7 at address 11 of block 3.
            Assert.True(equip.Write(3, 10, new object[] { "a", 7 }));
            // A second write into the same block updates its map in place.
            Assert.True(equip.Write(3, 11, new object[] { "b" }));
            object[] buff;
            // Start 9 and len 4 cover addresses 9 to 12. Addresses 9 and 12 were never written, so
            // they read as null, and 11 now holds "b".
            Assert.True(equip.Read("3", 9, 4, out buff));
            Assert.Equal(new object[] { null, "a", "b", null }, buff);
            // A block that was never written still reads as true, with nulls.
            Assert.True(equip.Read("4", 10, 1, out buff));
            Assert.Equal(new object[] { null }, buff);
            equip.Close();
        }

        [Fact]
        public void OpenAndCloseDropWhatWasStored()
        {
            var equip = Open();
            object[] buff;
            equip.Write(1, 0, new object[] { "a" });
            // A second Open without a Close also empties the store.
            equip.Open();
            equip.Read("1", 0, 1, out buff);
            Assert.Null(buff[0]);
            equip.Write(1, 0, new object[] { "a" });
            equip.Close();
            equip.Read("1", 0, 1, out buff);
            Assert.Null(buff[0]);
        }
    }
}

// Does the part of the program that loads the drivers: loads one by name, configures it and drives it with the commands on standard input.
using System;
using System.Data;
using Zenrolor.Equips;
using Zenrolor.Equips.Connection;

namespace Host
{
    public class Program
    {
        // Usage: <equip> <name> [<connection>]; then open, read <start> <len> <block>, write <block> <start> <value>... and close, one a line.
        public static void Main(string[] args)
        {
            // Builds the type name from the first argument, so "MSSQL.Database" looks up
            // Zenrolor.Equip.ConfigInfo.MSSQL.Database.Equip in the assembly that holds BaseEquip.
            // Passing true makes an unknown name throw instead of giving null.
            Type type = typeof(BaseEquip).Assembly.GetType("Zenrolor.Equip.ConfigInfo." + args[0] + ".Equip", true);
            BaseEquip equip = (BaseEquip)Activator.CreateInstance(type);
            equip.Name = args[1];
            BaseConnType connType = null;
            // Only these two driver names get connection settings. Any other driver runs with a
            // null ConnType, as the Default test driver does.
            if (args[0] == "MSSQL.Database")
                connType = new Zenrolor.Equips.Connection.Database.ConnType { ConnectionString = args[2] };
            else if (args[0] == "Test.GroupNet")
                connType = new Zenrolor.Equips.Connection.GroupNet.ConnType { IPList = args[2] };
            // The driver reads its connection settings through Main. The database tests show that
            // the driver then keeps its live connection in ConnType.Connection.
            equip.Main = new Zenrolor.Equips.Main { ConnType = connType };
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Splits into at most 4 pieces so the block of a read keeps its spaces. For
                // example, "read 0 0 SELECT a FROM t" gives the block "SELECT a FROM t".
                string[] words = line.Split(' ', 4);
                if (words[0] == "open")
                {
                    Console.WriteLine(equip.Open());
                }
                else if (words[0] == "read")
                {
                    object[] buff;
                    // The command gives start, then len, then block, but Read takes the block
                    // first.
                    Console.WriteLine(equip.Read(words[3], int.Parse(words[1]), int.Parse(words[2]), out buff));
                    foreach (object o in buff)
                    {
                        DataRow row = o as DataRow;
                        // A DataRow prints as its items separated by tabs. Any other value prints
                        // through its ToString, and a null value prints an empty line.
                        Console.WriteLine(row != null ? string.Join("\t", row.ItemArray) : o);
                    }
                }
                else if (words[0] == "write")
                {
                    // Splits with no limit so each word after the block and the start becomes one
                    // value. For example, "write 1 10 5 null" gives {"5", null}, with every value
                    // a string.
                    string[] values = line.Split(' ');
                    object[] buff = new object[values.Length - 3];
                    for (int i = 0; i < buff.Length; i++)
                    {
                        buff[i] = values[i + 3] == "null" ? null : values[i + 3];
                    }
                    Console.WriteLine(equip.Write(int.Parse(words[1]), int.Parse(words[2]), buff));
                }
                else if (words[0] == "close")
                {
                    equip.Close();
                }
            }
        }
    }
}

using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using Zenrolor.Equips;
using Zenrolor.Equips.Connection.Database;

namespace Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// A static initializer runs once, so both tests share one server and the rows written into
        /// it.
        /// </summary>
        private static readonly int Port = StartServer();

        // Runs the SQL Server stand-in on a free loopback port, with PLC.sql and a few rows.
        private static int StartServer()
        {
            // Port 0 lets the system pick a free port. The probe is stopped so the server can bind
            // that port itself.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            new Thread(() => SqlServer.Program.Main(new[] { port.ToString(), "PLC.sql", "PLC.rows.sql" })) { IsBackground = true }.Start();
            // Main blocks in its accept loop and gives no ready signal, so this retries every 50
            // ms until a connection succeeds.
            while (true)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Dispose();
                    return port;
                }
                catch (SocketException)
                {
                    Thread.Sleep(50);
                }
            }
        }

        private static Zenrolor.Equip.ConfigInfo.MSSQL.Database.Equip Equip()
        {
            var connType = new ConnType { ConnectionString = "Server=127.0.0.1," + Port + ";User Id=sa;Password=x" };
            return new Zenrolor.Equip.ConfigInfo.MSSQL.Database.Equip { Name = "db", Main = new Main { ConnType = connType } };
        }

        [Fact]
        public void WritesRowsIntoPLCAndReadsThemBack()
        {
            var equip = Equip();
            Assert.True(equip.Open());
            var connection = Assert.IsType<SqlConnection>(equip.Main.ConnType.Connection);
            Assert.Equal(ConnectionState.Open, connection.State);
            // Writes to block 1 from address 10, so the four values land at addresses 10 to 13, as
            // the rows read back below show.
            Assert.True(equip.Write(1, 10, new object[] { 5, 2.5, "text", null }));
            object[] buff;
            // For this driver the block is SQL text, and buff gets one DataRow for each result
            // row, whatever start and len say.
            Assert.True(equip.Read("SELECT ssAddress, ssValue FROM dbo.PLC WHERE ssBlock = '1' ORDER BY ssAddress", 0, 0, out buff));
            Assert.Equal(4, buff.Length);
            Assert.Equal(new object[] { "10", "5" }, ((DataRow)buff[0]).ItemArray);
            Assert.Equal(new object[] { "11", "2.5" }, ((DataRow)buff[1]).ItemArray);
            Assert.Equal(new object[] { "12", "text" }, ((DataRow)buff[2]).ItemArray);
            // The null that was written comes back as DBNull.
            Assert.Equal(new object[] { "13", System.DBNull.Value }, ((DataRow)buff[3]).ItemArray);
            equip.Close();
            Assert.True(equip.Open());
            equip.Close();
        }

        [Fact]
        public void ReadOfFailingSqlOrUnreachableServerGivesFalseAndABufferOfLen()
        {
            var equip = Equip();
            object[] buff;
            // When the SQL fails, Read still returns a buffer sized by len, here three nulls.
            Assert.False(equip.Read("SELECT * FROM dbo.Missing", 0, 3, out buff));
            Assert.Equal(new object[3], buff);
            equip.Close();
            ((ConnType)equip.Main.ConnType).ConnectionString = "Server=127.0.0.1,1;User Id=sa;Password=x;Connect Timeout=1";
            Assert.False(equip.Read("SELECT 1", 0, 2, out buff));
            Assert.Equal(new object[2], buff);
            Assert.False(equip.Write(1, 10, new object[] { 5 }));
        }
    }
}

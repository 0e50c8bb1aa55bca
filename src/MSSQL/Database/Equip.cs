/*
 * Reads and writes device variables in a SQL Server database through one shared SqlConnection.
 * Open creates that connection on demand and publishes it on Main.ConnType.Connection. Read and
 * Write each call Open first, so callers need not open the device themselves. Close disposes the
 * connection and clears the field, so the next Open builds a new one. Every public method locks on
 * the instance, and the nested Open call inside Read and Write re-enters the same lock.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Zenrolor.Equip.ConfigInfo.MSSQL.Database
{
    public class Equip : Zenrolor.Equips.BaseEquip
    {
        /// <summary>
        /// Shared by all operations; Close sets it to null and Open recreates it.
        /// </summary>
        private SqlConnection readconn = new SqlConnection();
        public override bool Open()
        {
            lock(this)
            {
                if (readconn == null)
                    readconn = new SqlConnection();
                // An already open connection is reused as it is, without reapplying the connection
                // string.
                if (readconn.State == ConnectionState.Open)
                    return true;
                readconn.ConnectionString = ((Zenrolor.Equips.Connection.Database.ConnType)this.Main.ConnType).ConnectionString;
                try
                {
                    readconn.Open();
                }
                catch (Exception ex)
                {
                    ICSharpCode.Core.LoggingService.Error(string.Format("打开数据库设备连接失败!-({0})", ex.Message));
                }
                // Success is judged by the connection state rather than by the try block, so a
                // failed open clears the connection published on Main.ConnType.
                if (readconn != null && readconn.State == ConnectionState.Open)
                {
                    this.Main.ConnType.Connection = readconn;
                    return true;
                }
                else
                {
                    this.Main.ConnType.Connection = null;
                    return false;
                }
            }
        }

        public override bool Read(string block, int start, int len, out object[] buff)
        {
            lock (this)
            {
                // Assigned before any early return so the out parameter always holds an array; on
                // failure the caller gets len null slots.
                buff = new object[len];//给buff初始化长度，避免出现读取未初始化的错误。

                if (!this.Open()) return false;
                SqlDataAdapter sda = null;
                try
                {
                    // block holds the query text, and each row of the first result table becomes
                    // one element, so the result length follows the row count, not len.
                    sda = new SqlDataAdapter(block, readconn);
                    DataSet ds = new DataSet();
                    sda.Fill(ds);
                    DataTable dt = ds.Tables[0];
                    buff = new object[dt.Rows.Count];
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        buff[i] = dt.Rows[i];
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    ICSharpCode.Core.LoggingService.Error(string.Format("读取数据库设备变量失败!-({0})", ex.Message));
                    return false;
                }
            }
        }
        public override bool Write(int block, int start, object[] buff)
        {
            lock (this)
            {
                if (!this.Open()) return false;

                SqlCommand cmd = readconn.CreateCommand();
                string sql = "UPDATE dbo.PLC SET ssValue=@ssValue WHERE ssBlock=@ssBlock AND ssAddress=@ssAddress";
                try
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = sql;
                    // Runs one UPDATE per element, sending block and address as strings; e.g.
                    // block 3, start 10 and two values update addresses "10" and "11". Rows
                    // updated before a failing element stay updated.
                    for (int i = 0; i < buff.Length; i++)
                    {
                        cmd.Parameters.Clear();
                        object o = buff[i];
                        // A null element is stored as SQL NULL.
                        if (o == null) o = DBNull.Value;
                        cmd.Parameters.AddWithValue("@ssValue", o);
                        cmd.Parameters.AddWithValue("@ssBlock", block.ToString());
                        cmd.Parameters.AddWithValue("@ssAddress", (start + i).ToString());
                        cmd.ExecuteNonQuery();
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    ICSharpCode.Core.LoggingService.Error(string.Format("写入数据库设备变量失败!-({0})", ex.Message));
                    return false;
                }
            }
        }
        public override void Close()
        {
            lock (this)
            {
                try
                {
                    if (readconn != null)
                    {
                        readconn.Close();
                        readconn.Dispose();
                        // Cleared so the next Open creates a new connection instead of reusing the
                        // disposed one.
                        readconn = null;
                    }
                }
                catch (Exception ex)
                {
                    ICSharpCode.Core.LoggingService.Error(string.Format("关闭数据库设备连接失败!-({0})", ex.Message));
                    ICSharpCode.Core.LoggingService.Error(ex.StackTrace);
                }
            }
        }
    }
}

/*
 * Connection settings holding the connection string a database driver connects with.
 */
namespace Zenrolor.Equips.Connection.Database
{
    public class ConnType : BaseConnType
    {
        public string ConnectionString { get; set; }
    }
}

/*
 * Base for connection settings. Connection holds the live connection object a driver stores.
 */
namespace Zenrolor.Equips.Connection
{
    public class BaseConnType
    {
        public object Connection { get; set; }
    }
}

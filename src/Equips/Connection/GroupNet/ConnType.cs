/*
 * Connection settings holding IPList, a list of name:host entries separated by semicolons.
 */
namespace Zenrolor.Equips.Connection.GroupNet
{
    public class ConnType : BaseConnType
    {
        public string IPList { get; set; }
    }
}

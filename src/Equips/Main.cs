/*
 * Carries a driver's connection settings. ConnType stays null where no connection type is set.
 */
using Zenrolor.Equips.Connection;

namespace Zenrolor.Equips
{
    public class Main
    {
        public BaseConnType ConnType { get; set; }
    }
}

/*
 * Stub device that needs no connection: Open always succeeds, Write always fails, and Read returns
 * a single counter value that rises by one per call.
 */
using Zenrolor.Equips;

namespace Zenrolor.Equip.ConfigInfo.Test.Default
{
    public class Equip : Zenrolor.Equips.BaseEquip
    {
        private int iPost;
        public override bool Open()
        {
            return true;
        }
        public override bool Read(string block, int start, int len, out object[] buff)
        {
            // Wraps to zero near int.MaxValue, so the counter never overflows.
            if (iPost >= int.MaxValue - 10)
            {
                iPost = 0;
            }
            iPost++;
            buff = new object[] { iPost };
            return true;
        }

        public override bool Write(int block, int start, object[] buff)
        {
            return false;
        }

        public override void Close()
        {

        }
    }
}

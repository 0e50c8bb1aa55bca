/*
 * In-memory device that stores written values per block and address, so later reads return them.
 * Open and Close both discard all stored data.
 */
using System.Collections.Generic;
using Zenrolor.Equips;
using Zenrolor.Equips.Connection;

namespace Zenrolor.Equip.ConfigInfo.WriteRead.Default
{
    public class Equip : Zenrolor.Equips.BaseEquip
    {
        /// <summary>
        /// Keys are block numbers as decimal strings; values are Dictionary&lt;int, object&gt; maps
        /// from address to value.
        /// </summary>
        Dictionary<string, object> BlockLst = new Dictionary<string, object>();
        public override bool Open()
        {
            BlockLst = new Dictionary<string, object>();
            return true;
        }
        public override bool Read(string block, int start, int len, out object[] buff)
        {//块地址：地址
            // Slots for addresses never written stay null, and an unknown block returns all nulls;
            // Read always returns true. E.g. after Write(5, 10, {a, b}), Read("5", 9, 3) gives
            // {null, a, b}.
            buff = new object[len];
            object dics = null;
            if (BlockLst.TryGetValue(block, out dics))
            {
                if (dics is Dictionary<int, object>)
                {
                    Dictionary<int, object> dic = dics as Dictionary<int, object>;
                    for (int i = 0; i < len; i++)
                    {
                        object d = null;
                        if (dic.TryGetValue(i+start, out d))
                        {
                            buff[i] = d;
                        }
                    }
                }
            }
                
            return true;
        }
        public override bool Write(int block, int start, object[] buff)
        {//块地址：地址
            Dictionary<int, object> dic = new Dictionary<int, object>();
            object dics = null;
            // block is converted with ToString so it matches the string keys that Read uses.
            if (BlockLst.TryGetValue(block.ToString(),out dics))
            {
                if (dics is Dictionary<int, object>)
                {
                    dic = dics as Dictionary<int, object>;
                }
            }
            else
            {
                BlockLst.Add(block.ToString(),dic);
            }
            for (int i = 0; i < buff.Length; i++)
            {
                // Existing addresses are overwritten and new ones are added.
                if (dic.ContainsKey(i + start))
                {
                    dic[i + start] = buff[i];
                }
                else
                {
                    dic.Add(i + start, buff[i]);
                }
            }
            return true;
        }
        public override void Close()
        {
            BlockLst = new Dictionary<string, object>();
        }
    }
}

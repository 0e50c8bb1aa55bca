/*
 * Test device that checks whether its Name appears in a name-to-IP list taken from a GroupNet
 * connection setting, then serves a rising counter like the default stub. Open parses the list
 * once through GetIPS and caches it. Read ignores its arguments, and Write always fails.
 */
using System;
using System.Collections.Generic;
using Zenrolor.Equips;
using Zenrolor.Equips.Connection;
using ICSharpCode.Core;

namespace Zenrolor.Equip.ConfigInfo.Test.GroupNet
{
    public class Equip : Zenrolor.Equips.BaseEquip
    {
        private Zenrolor.Equips.Connection.GroupNet.ConnType connType;
        private Dictionary<string, string> _dicIP;
        /// <summary>
        /// Parses IPList as entries separated by ';', each in the form "name:ip". Empty entries and
        /// entries without ':' are skipped, and only the first two ':' parts count. A duplicate
        /// name makes Add throw; the error is logged, and the entries parsed before it are kept.
        /// </summary>
        public Dictionary<string, string> GetIPS()
        {
            connType = (Zenrolor.Equips.Connection.GroupNet.ConnType)this.Main.ConnType;
            _dicIP = new Dictionary<string, string>();
            try
            {
                if (!string.IsNullOrEmpty(connType.IPList))
                {
                    string strIPS = connType.IPList;
                    string[] lstIPS = strIPS.Split(';');
                    if (lstIPS != null && lstIPS.Length > 0)
                    {
                        foreach (string strIP in lstIPS)
                        {
                            if (!string.IsNullOrEmpty(strIP))
                            {
                                string[] lstIP = strIP.Split(':');
                                if (lstIP != null && lstIP.Length > 1)
                                {
                                    _dicIP.Add(lstIP[0], lstIP[1]);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingService.Error("打开设备失败:解析设备配置错误-" + ex.Message);
            }
            return _dicIP;
        }
        public override bool Open()
        {
            // Parsed only on the first Open, so later changes to IPList are not picked up.
            if (_dicIP == null)
            {
                _dicIP = GetIPS();
            }

            // The lookup is exact and case-sensitive, so e.g. Name "G1" matches only an entry that
            // starts with "G1:".
            if (_dicIP.ContainsKey(this.Name))
            {
                string ipstr = _dicIP[this.Name];
                LoggingService.Debug(string.Format("{0}:{1}", this.Name, ipstr));
                return true;
            }
            else
            {
                LoggingService.Debug(string.Format("设备配置中不存在此设备组的IP-{0}", this.Name));
                return false;
            }
        }

        private int iPost;
        public override bool Read(string block, int start, int len, out object[] buff)
        {
            // Wraps to zero before int.MaxValue so the counter never overflows.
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

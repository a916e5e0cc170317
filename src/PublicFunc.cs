/*
 * Static helpers shared across the program: the checksum sent with device commands, the password
 * hash the user table is checked against, zero-padded hour and minute lists for time pickers, and
 * the local IPv4 address.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace PDUManager
{
    /// <summary>
    /// 公共函数
    /// </summary>
    public static class PublicFunc
    {
        /// <summary>
        /// 计算设备命令的校验值：START 与 check 之间文本的字节和，对 256 取模
        /// </summary>
        /// <param name="text">例如 "open io='5'"</param>
        /// <returns>0-255</returns>
        public static int getCode(string text)
        {
            int nSum = 0;
            foreach (byte b in Encoding.UTF8.GetBytes(text))
            {
                nSum += b;
            }
            // For example, "PVC_get" sums to 648, and 648 % 256 = 136. The sum runs over UTF-8
            // bytes, so a Chinese character adds three bytes.
            return nSum % 256;
        }

        /// <summary>
        /// MD5 加密，结果为 Base64 字符串
        /// </summary>
        public static string MD5Encrypt64(string password)
        {
            using (MD5 md5 = MD5.Create())
            {
                // The 16-byte digest always encodes to 24 Base64 characters ending in "==".
                // CheckUserPassWord is given this form, not the plain password.
                return Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(password)));
            }
        }

        /// <summary>
        /// 小时列表 00-23
        /// </summary>
        public static List<string> GetHoursList()
        {
            List<string> list = new List<string>();
            for (int i = 0; i < 24; i++)
            {
                // The D2 format pads to two digits, so 7 becomes "07", matching times such as
                // "06:00".
                list.Add(i.ToString("D2"));
            }
            return list;
        }

        /// <summary>
        /// 分钟列表 00-59
        /// </summary>
        public static List<string> GetMinuteList()
        {
            List<string> list = new List<string>();
            for (int i = 0; i < 60; i++)
            {
                list.Add(i.ToString("D2"));
            }
            return list;
        }

        /// <summary>
        /// 获取本机 IPv4 地址（第一个工作中的网卡），没有时为 127.0.0.1
        /// </summary>
        public static string GetRealIP()
        {
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Adapters that are down and loopback adapters are skipped.
                if (adapter.OperationalStatus != OperationalStatus.Up || adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                {
                    continue;
                }
                foreach (UnicastIPAddressInformation addr in adapter.GetIPProperties().UnicastAddresses)
                {
                    // The first IPv4 address of the first usable adapter wins, in the order the
                    // system reports adapters; IPv6 addresses are passed over.
                    if (addr.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return addr.Address.ToString();
                    }
                }
            }
            return "127.0.0.1";
        }
    }
}

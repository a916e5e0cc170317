// Stand-in for a PDU device (a device is not rebuilt): it plays one PDU with eight outlets against
// PDUManager over the plain-text TCP protocol that MainWindow and PDUView speak, so that login, live
// status, switching, schedules, reboots and alarms can be tried without hardware.
// 用法: PduDevice HOST PORT DEVICE_ID DEVICE_NAME   控制台输入 door / smoke / water 发送对应告警
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PduDevice
{
    public static class Program
    {
        /// <summary>
        /// 每个插口打开时的负载电流（0.01A）
        /// </summary>
        private static readonly int[] LoadCurrent = { 50, 60, 70, 80, 90, 100, 110, 120 };
        private const int Voltage = 22000;              // 0.01V
        private const int HeartBeatSeconds = 5;
        private const int FramePauseMs = 200;            // 两帧之间的间隔，使每帧单独到达

        private static readonly object sync = new object();
        private static Socket sock;
        private static int nState = 0x0F;                // 插口状态位，插口 n 为 1 << (n-1)
        private static double dEnergyWh;
        private static DateTime lastEnergyTime = DateTime.Now;
        private static int nDoor, nSmoke, nWater;        // 下一帧 PVC_Info 中的告警值

        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("用法: PduDevice HOST PORT DEVICE_ID DEVICE_NAME");
                return 1;
            }
            sock = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            sock.Connect(args[0], int.Parse(args[1]));
            Console.WriteLine("已连接 {0}:{1}", args[0], args[1]);
            Send(string.Format("START login device='{0}' id='{1}' type='PDU8' user='admin' password='admin' END", args[3], args[2]));

            bool bLogin = false;
            byte[] buffer = new byte[65536];
            while (true)
            {
                int len;
                try
                {
                    len = sock.Receive(buffer);
                }
                catch (SocketException)
                {
                    len = 0;
                }
                if (len == 0)
                {
                    Console.WriteLine("连接已断开");
                    return 0;
                }
                string text = Encoding.UTF8.GetString(buffer, 0, len);
                Console.WriteLine("<- " + text);
                if (!bLogin && text.Contains("Login Successful"))
                {
                    bLogin = true;
                    OnLogin();
                }
                string[] frames = text.Split(new[] { "START " }, StringSplitOptions.None);
                for (int i = 1; i < frames.Length; i++)
                {
                    Handle(frames[i].Trim());
                }
            }
        }

        /// <summary>
        /// 登录成功：发送插口名称、插口状态和测量值，开始心跳和控制台输入
        /// </summary>
        private static void OnLogin()
        {
            StringBuilder remark = new StringBuilder("START remark");
            for (int i = 1; i <= LoadCurrent.Length; i++)
            {
                remark.AppendFormat(" name{0}='outlet{0}'", i);
            }
            Send(remark.Append(" END").ToString());
            SendIoState();
            SendPvcInfo();

            new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(HeartBeatSeconds * 1000);
                    Send("S");
                }
            }) { IsBackground = true }.Start();

            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    lock (sync)
                    {
                        switch (line.Trim())
                        {
                            case "door": nDoor = 1; break;
                            case "smoke": nSmoke = 1; break;
                            case "water": nWater = 1; break;
                            default: Console.WriteLine("输入 door、smoke 或 water"); continue;
                        }
                        SendPvcInfo();
                    }
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 处理一条命令，frame 为 "START " 之后的文本
        /// </summary>
        private static void Handle(string frame)
        {
            if (frame.StartsWith("PVC_get"))
            {
                SendPvcInfo();
            }
            else if (frame.StartsWith("PDU_getswitch"))
            {
                SendIoState();
            }
            else if (frame.StartsWith("TIME_getup"))
            {
                DateTime now = DateTime.Now;
                Send(string.Format("START TIME_getup date='{0:yyyy-MM-dd}' time='{0:HH:mm:ss}' END", now));
            }
            else if (frame.StartsWith("open ") || frame.StartsWith("close ") || frame.StartsWith("handcontrol "))
            {
                int nPos = frame.IndexOf(" check");
                string check = nPos > 0 ? Value(frame, "check") : null;
                if (check == null || GetCode(frame.Substring(0, nPos)).ToString() != check)
                {
                    Console.WriteLine("校验值错误，拒绝命令: START " + frame);
                    return;
                }
                if (frame.StartsWith("handcontrol "))
                {
                    int nMask = int.Parse(Value(frame, "state"));
                    Switch(nMask, false);
                    new Thread(() =>
                    {
                        Thread.Sleep(2000);
                        Switch(nMask, true);
                    }) { IsBackground = true }.Start();
                }
                else
                {
                    Switch(int.Parse(Value(frame, "io")), frame.StartsWith("open "));
                }
            }
        }

        /// <summary>
        /// 打开或关闭 nMask 中的插口，并回显
        /// </summary>
        private static void Switch(int nMask, bool bOpen)
        {
            lock (sync)
            {
                AddEnergy();
                nState = bOpen ? (nState | nMask) & 0xFF : nState & ~nMask;
                Send(string.Format("START {0} io='{1}' END", bOpen ? "open" : "close", nMask));
            }
        }

        private static void SendIoState()
        {
            lock (sync)
            {
                Send(string.Format("START iostate total='{0}' io8='{1}' END", LoadCurrent.Length, nState));
            }
        }

        /// <summary>
        /// 测量值来自插口状态：打开的插口有负载，电能随功率累加
        /// </summary>
        private static void SendPvcInfo()
        {
            lock (sync)
            {
                AddEnergy();
                StringBuilder currents = new StringBuilder();
                for (int i = 0; i < LoadCurrent.Length; i++)
                {
                    currents.AppendFormat(" c{0}='{1}'", i, OutletCurrent(i));
                }
                Send(string.Format("START PVC_Info p='{0}' v='{1}' c='{2}' e='{3}' t='253' h='456' t1='248' h1='470' cl='1'{4} D='{5}' D1='0' W='{6}' S='{7}' END",
                    Power(), Voltage, TotalCurrent(), (long)dEnergyWh, currents, nDoor, nWater, nSmoke));
                nDoor = nSmoke = nWater = 0;
            }
        }

        private static int OutletCurrent(int i)
        {
            return (nState & (1 << i)) != 0 ? LoadCurrent[i] : 0;
        }

        private static int TotalCurrent()
        {
            int nTotal = 0;
            for (int i = 0; i < LoadCurrent.Length; i++)
            {
                nTotal += OutletCurrent(i);
            }
            return nTotal;
        }

        /// <summary>
        /// 功率（W）= 电压 × 电流
        /// </summary>
        private static int Power()
        {
            return (int)((long)Voltage * TotalCurrent() / 10000);
        }

        private static void AddEnergy()
        {
            DateTime now = DateTime.Now;
            dEnergyWh += Power() * (now - lastEnergyTime).TotalHours;
            lastEnergyTime = now;
        }

        /// <summary>
        /// 校验值：字节和对 256 取模
        /// </summary>
        private static int GetCode(string text)
        {
            int nSum = 0;
            foreach (byte b in Encoding.UTF8.GetBytes(text))
            {
                nSum += b;
            }
            return nSum % 256;
        }

        /// <summary>
        /// 取 key='value' 中的 value，没有时为 null
        /// </summary>
        private static string Value(string frame, string key)
        {
            int nPos = frame.IndexOf(" " + key + "='");
            if (nPos < 0)
            {
                return null;
            }
            nPos += key.Length + 3;
            int nEnd = frame.IndexOf('\'', nPos);
            return nEnd < 0 ? null : frame.Substring(nPos, nEnd - nPos);
        }

        private static void Send(string frame)
        {
            lock (sync)
            {
                sock.Send(Encoding.UTF8.GetBytes(frame));
                Console.WriteLine("-> " + frame);
                Thread.Sleep(FramePauseMs);
            }
        }
    }
}

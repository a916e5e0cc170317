namespace PDUManager
{
    /// <summary>
    /// 自定义操作，对应 TCustom 表
    /// </summary>
    public class CustomOper
    {
        public int ID { get; set; }
        public int No { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// 1 打开，其它 关闭
        /// </summary>
        public int Cmd { get; set; }
        /// <summary>
        /// 插口号，逗号分隔，如 "1,3"
        /// </summary>
        public string Socks { get; set; }

        /// <summary>
        /// 插口命令字：插口 n 对应 1 &lt;&lt; (n-1)，"1,3" 为 5
        /// </summary>
        public int GetSockCmd()
        {
            int nCmd = 0;
            foreach (string str in Socks.Split(','))
            {
                nCmd += 1 << (int.Parse(str) - 1);
            }
            return nCmd;
        }
    }
}

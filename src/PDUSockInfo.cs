/*
 * Pairs one outlet's display name with its number.
 */
namespace PDUManager
{
    /// <summary>
    /// 插口信息：名称与序号
    /// </summary>
    public class PDUSockInfo
    {
        public string SockName { get; set; }
        public int SockNo { get; set; }
    }
}

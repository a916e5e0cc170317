/*
 * Plain data holder for one device's login details; CustomId starts at -1, which the tests read
 * back as the stored custom_id.
 */
namespace PDUManager
{
    /// <summary>
    /// 设备登录信息，对应 TDevices 表
    /// </summary>
    public class DeviceInfo
    {
        public string DeviceID { get; set; }
        public string DeviceIP { get; set; }
        public string DeviceName { get; set; }
        public string DeviceType { get; set; }
        public string DeviceUser { get; set; }
        public string DevicePassWd { get; set; }
        public int CustomId { get; set; } = -1;
    }
}

using System;
using log4net;

// log4net 从 App.config 读取配置
[assembly: log4net.Config.XmlConfigurator(Watch = true)]

namespace PDUManager
{
    /// <summary>
    /// 日志帮助类，写入 Log 目录
    /// </summary>
    public static class LogHelper
    {
        public static readonly ILog loginfo = LogManager.GetLogger("loginfo");

        public static readonly ILog logerror = LogManager.GetLogger("logerror");

        /// <summary>
        /// 写错误日志
        /// </summary>
        public static void WriteLog(string info, Exception ex)
        {
            logerror.Error(info, ex);
        }
    }
}

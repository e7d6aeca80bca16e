/*
 * Wraps one log4net logger behind a single shared instance. ConfigureAndWatch loads the XML config
 * file and reapplies it whenever the file changes. Call it at startup, before logging is relied
 * on. Overloads that take a title write "title:message" and pass the exception to log4net.
 */
using System;
using System.IO;
using log4net;

namespace XFrame.Data
{
    /// <summary>
    /// 日志，按 log4net 配置文件写
    /// </summary>
    public class JLogger
    {
        /// <summary>
        /// Created once per process and shared by every caller, including _c.Logger.
        /// </summary>
        private static readonly JLogger current = new JLogger();
        private readonly ILog log = LogManager.GetLogger(typeof(JLogger));

        public static JLogger Current
        {
            get { return current; }
        }

        public static void ConfigureAndWatch(string path)
        {
            log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo(path));
        }

        public void Debug(string msg)
        {
            log.Debug(msg);
        }

        public void Debug(string title, string msg, Exception ex)
        {
            log.Debug(title + ":" + msg, ex);
        }

        public void Info(string msg)
        {
            log.Info(msg);
        }

        public void Error(string msg)
        {
            log.Error(msg);
        }

        public void Error(string msg, Exception ex)
        {
            log.Error(msg, ex);
        }

        public void Error(Exception ex)
        {
            // The exception's own message becomes the log text.
            log.Error(ex.Message, ex);
        }

        public void Error(string title, string msg, Exception ex)
        {
            log.Error(title + ":" + msg, ex);
        }
    }
}

/*
 * Holds process-wide static settings for the client: tenant, chain and user identifiers, a backup
 * flag, service addresses and a token. Each value lives in a static field that any caller can read
 * or overwrite. The main service address is read from appSettings on every access, and the backup
 * flag chooses which of two keys is used. SaveConfig writes one appSettings entry back to the
 * executable's config file and makes the running process reload it, so later reads of XunPeiSoaUrl
 * see the change.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.Windows.Forms;
using XFrame.Util;

namespace Client.BELROBEX
{
    public class AppUtil
    {




        #region 当前环境参数

        private static int g_RentId = 0;
        private static int g_ChainId = 0;
        private static int g_ErpUserId = 0;
        /// <summary>
        /// Only the value 1 switches XunPeiSoaUrl to the backup key; any other value, including the
        /// default 0, uses the primary key.
        /// </summary>
        private static int g_IsBak = 0;



        public static int RentId
        {
            get { return g_RentId; }
            set { g_RentId = value; }
        }
        public static int ChainId
        {
            get { return g_ChainId; }
            set { g_ChainId = value; }
        }
        public static int ErpUserId
        {
            get { return g_ErpUserId; }
            set { g_ErpUserId = value; }
        }

        public static int IsBak
        {
            get { return g_IsBak; }
            set { g_IsBak = value; }
        }

        /// <summary>
        /// SOA地址
        /// </summary>
        public static string XunPeiSoaUrl
        {
            get
            {
                try
                {
                    string vVal = ConfigurationManager.AppSettings["XunPei.SOA.URL"];
                    // The appSettings indexer yields null rather than throwing when a key is
                    // absent, so a missing entry returns null here, not the fallback below.
                    if (IsBak == 1)
                    {
                        vVal = ConfigurationManager.AppSettings["XunPei.SOA.URLB"];
                    }
                    return vVal;
                }
                catch
                {
                    // Reached only when reading the configuration throws, for example when the
                    // config file cannot be parsed.
                    return "https://soa.example/Hosting/SOADataGeter.svc";
                }
            }

        }

        /// <summary>
        /// Not loaded from configuration in this class; it stays null until a caller assigns it,
        /// and CCBll.GetCustomerInfo passes it to its server caller.
        /// </summary>
        private static string g_BarCodeSoaUrl;

        public static string BarCodeSoaUrl {
            get { return g_BarCodeSoaUrl; }
            set { g_BarCodeSoaUrl = value; }
        }

        private static string g_PrintReportSoaUrl;

        public static string PrintReportSoaUrl
        {
            get { return g_PrintReportSoaUrl; }
            set { g_PrintReportSoaUrl = value; }
        }

        private static string g_token;
        public static string Token
        {
            get
            {
                return g_token;
            }
            set
            {
                g_token = value;
            }
        }

        /// <summary>
        /// 更改本地配置
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static bool SaveConfig(string key, string value)
        {
            try
            {
                System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                // The key must already exist in appSettings: for an absent key the indexer returns
                // null, the assignment throws, and the error is logged and rethrown to the caller.
                config.AppSettings.Settings[key].Value = value;
                config.Save();
                // The saved section is read again so the running process sees the new value.
                ConfigurationManager.RefreshSection("appSettings");
                // Mono 的 RefreshSection 不重读文件：丢掉它缓存的配置，下次读取时重新打开
                object configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null);
                configSystem?.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(configSystem, null);
                return true;
            }
            catch (Exception ex)
            {
                Loger.WriteServerLog(ex.Message + string.Format(",key:{0},value:{1}", key, value), "AppUtil.SaveConfig", ex);
                throw ex;
            }
        }
        #endregion

    }

    public enum VirtualKeys : byte
    {
        VK_NUMLOCK = 0x90,
        VK_SCROLL = 0x91,
        VK_CAPITAL = 0x14,
        VK_A = 0x41,
    }
}

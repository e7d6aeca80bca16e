/*
 * Groups client-side helpers: Loger writes local logs through JLogger and sends error reports to
 * the server, AliUploader stores files in an Aliyun OSS bucket, and BelreMexERPServerCaller sends
 * request packets to an ERP site and logs their timing. Loger's static constructor runs before any
 * of its members are used. It fills the hardware query list, then reads machine data through WMI,
 * which sets the MAC, IP, OS and machine-code values as side effects, and finally reads the
 * program version from a config file. Every server log packet carries these values. Server logging
 * goes through EPCServerCaller, so a missing EPC service setting makes those calls fail inside
 * their own catch blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Management;
using System.IO;

using XFrame.Data;
using XFrame.Util;
using System.Configuration;

namespace Client.BELROBEX
{
    /// <summary>
    /// 通用工具
    /// </summary>
    public static class Loger
    {
        /// <summary>
        /// Maps each WMI class name to the properties read from it, in order. InitHardWareInfo
        /// fills it once and GetCompuerUnCode reads it.
        /// </summary>
        static readonly Dictionary<string, string[]> hardWareList;

        #region 属性
        /// <summary>
        ///  日志Id 格式化规则 登录站点id + 登录连锁id + yyyyMMddHHmmssfff
        /// </summary>
        private static string LogId { get { System.Threading.Thread.Sleep(1); return string.Format("{0}{1}{2}", AppUtil.RentId, AppUtil.ChainId, DateTime.Now.ToString("yyyyMMddHHmmssfff")); } }

        /// <summary>
        /// 程序版本号
        /// </summary>
        private static string VERSION { get; set; }

        /// <summary>
        /// 操作系统类型
        /// </summary>
        private static string OS { get; set; }

        /// <summary>
        /// 本地IP
        /// </summary>
        private static string IP { get; set; }

        /// <summary>
        /// 本地MAC
        /// </summary>
        private static string MAC { get; set; }

        /// <summary>
        /// 本地唯一码
        /// </summary>
        public static string UniqueCode { get; private set; }

        /// <summary>
        /// 本地唯一码DTL
        /// </summary>
        public static string CodeDtl { get; private set; }

        #endregion

        /// <summary>
        /// 写本地日志
        /// </summary>
        /// <param name="debugstr"></param>
        public static void WriteLog(string debugstr)
        {
            JLogger.Current.Debug(debugstr);
        }

        public static void WriteErrorLog(string err)
        {
            JLogger.Current.Error(err);
        }

        public static void WriteErrorLog(string err, Exception ex)
        {
            JLogger.Current.Error(err, ex);
        }

        /// <summary>
        /// 写服务端日志
        /// </summary>
        /// <param name="log">日志信息</param>
        /// <param name="action">发生日志的action</param>
        /// <returns></returns>
        public static bool WriteServerLog(string log, string action, Exception ex = null, params string[] parameter)
        {
            // Returns true only when the server accepts the entry (State above zero). A rejected
            // response or any exception leaves false, including EPCServerCaller's constructor
            // throwing on a missing service URL.
            bool flag = false;

            // The local log is written before the server call, so the entry is kept even when the
            // server cannot be reached.
            JLogger.Current.Error(log, ex);

            try
            {
                string parameters = string.Empty;
                // Extra parameters are joined with commas, so "a" and "b" give "a,b"; with none
                // the value is an empty string.
                if (parameter != null && parameter.Length > 0)
                {
                    parameters = string.Join(",", parameter);
                }

                var caller = new EPCServerCaller();
                var packet = new Zenberex.BelreMex.Contract.Data.RequestPacket("LogManageAction.AddClientLog");
                packet.SetParameter("log", log);
                packet.SetParameter("actionname", action);

                packet.SetParameter("RentId", AppUtil.RentId);
                packet.SetParameter("ChainId", AppUtil.ChainId);
                packet.SetParameter("UserId", AppUtil.ErpUserId);

                //客户端日志需要
                packet.SetParameter("ClientDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                // These machine values were set by the static constructor; any that failed to load
                // are sent as null.
                packet.SetParameter("Version", VERSION);
                packet.SetParameter("OSName", OS);
                packet.SetParameter("IP", IP);
                packet.SetParameter("MAC", MAC);
                packet.SetParameter("UniqueCode", UniqueCode);
                packet.SetParameter("CodeDtl", CodeDtl);
                packet.SetParameter("Parameters", parameters);

                // Exception text and stack trace are sent only when an exception was given.
                if (ex != null)
                {
                    packet.SetParameter("logex", ex.ToString());

                    packet.SetParameter("StackTrace", ex.StackTrace);
                }

                var response = caller.Entrance(packet);
                if (response.State > 0)
                {
                    // The server-assigned logId is shown to the user only for exception reports.
                    // The try keeps a failed message box from turning an accepted log into a false
                    // result.
                    var logId = response.GetResultItemValue("logId");
                    try
                    {
                        if (ex != null)
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format("{0}(错误码：{1})", (log ?? ex.Message), logId));
                        }
                    }
                    catch { }

                    return true;
                }
            }
            catch (Exception)
            {
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        static Loger()
        {
            // The list must be filled before GenerateUniqueCode, which reads it through
            // GetCompuerUnCode.
            hardWareList = new Dictionary<string, string[]>();

            InitHardWareInfo();

            GenerateUniqueCode();

            try
            {
                // The version comes from the config file of a specific executable in the base
                // directory, which need not be this process's own config. If the file is missing,
                // VERSION stays null; a missing key throws and is logged below.
                var exeFile = AppDomain.CurrentDomain.BaseDirectory + "belremex.exe.Config";
                if (System.IO.File.Exists(exeFile))
                {
                    ExeConfigurationFileMap configFile = new ExeConfigurationFileMap();
                    configFile.ExeConfigFilename = exeFile;
                    Configuration config = ConfigurationManager.OpenMappedExeConfiguration(configFile, ConfigurationUserLevel.None);
                    VERSION = config.AppSettings.Settings["BELREMEX.VERSION"].Value;
                }
            }
            catch (Exception ex)
            {
                JLogger.Current.Error("操作日志方法Loger异常！获取程序版本号失败！", ex);
            }
        }

        /// <summary>
        /// Pos机日志记录入口
        /// </summary>
        /// <param name="logId">最终需要记录到服务器的日志Id</param>
        /// <param name="msg">个人定义的称信息</param>
        /// <param name="eMsg">由Exception对象的Message属性或自动生成的信息组成</param>
        /// <param name="action">方法完整名称 值可能为空</param>
        /// <param name="stackTrace">Exception.StackTrace 值可能为空</param>
        /// <param name="parameters">方法的参数字符串集，以,分割 值可能为空</param>
        private static void WriteServerLog(string logId, string msg, string eMsg, string action, string stackTrace, string parameters)
        {
            // Unlike the public overload, this posts to AddClientLogPlus with a log id made on the
            // client. It ignores the response and only logs its own failures locally, so it does
            // not throw.
            try
            {
                var caller = new EPCServerCaller();
                var packet = new Zenberex.BelreMex.Contract.Data.RequestPacket("LogManageAction.AddClientLogPlus");
                packet.SetParameter("log", msg);
                packet.SetParameter("actionname", action);
                packet.SetParameter("logex", eMsg);

                packet.SetParameter("RentId", AppUtil.RentId);
                packet.SetParameter("ChainId", AppUtil.ChainId);
                packet.SetParameter("UserId", AppUtil.ErpUserId);

                packet.SetParameter("LogId", logId);

                packet.SetParameter("ClientDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                packet.SetParameter("Version", VERSION);
                packet.SetParameter("OSName", OS);
                packet.SetParameter("IP", IP);
                packet.SetParameter("MAC", MAC);
                packet.SetParameter("UniqueCode", UniqueCode);
                packet.SetParameter("CodeDtl", CodeDtl);
                packet.SetParameter("Parameters", parameters);
                packet.SetParameter("StackTrace", stackTrace);

                var response = caller.Entrance(packet);
            }
            catch (Exception ex)
            {
                JLogger.Current.Error("操作日志方法WriteServerLog异常", ex);
            }
        }

        /// <summary>
        /// pos机捕捉异常日志处理，入库与日志信息返回；目前只能用于客户端
        /// </summary>
        /// <param name="ex">Exception</param>
        /// <param name="Msg">当前记录日志的个人定义信息 值可为空</param>
        /// <returns></returns>
        public static string ErrorLogHandle(this Exception ex, string Msg = null, params string[] parameters)
        {
            // Any failure inside, such as a null parameters array passed explicitly, is logged and
            // its message is returned in place of the formatted text.
            try
            {
                if (string.IsNullOrEmpty(Msg)) //如果Msg为空，则赋值成Exception.Message信息
                {
                    Msg = ex.Message;
                }

                var MethodNm = string.Empty;  //获取异常发生地方法名称
                // Frame 0 is ErrorLogHandle itself, so frame 1 is the method that called it. That
                // method's declaring type and name become the action name sent to the server.
                System.Diagnostics.StackTrace stackC = new System.Diagnostics.StackTrace();
                System.Diagnostics.StackFrame sf = stackC.GetFrame(1);
                System.Reflection.MethodBase method = sf.GetMethod();
                MethodNm = string.Format("{0}.{1}", method.ReflectedType.FullName, method.Name);

                var stackTrace = ex.StackTrace;//获取异常对象的 Exception.StackTrace 信息

                var parameterStr = string.Empty;//获取异常发生地方法的参数（字符串格式集合，以,分割）

                if (parameters.Length > 0)
                {
                    parameterStr = string.Join(",", parameters);
                }

                // LogId is read once so the id shown to the user and the one sent to the server
                // match; each read of LogId produces a new value.
                var logId = LogId;    //日志Id信息组合生成

                Action writeLocalLog = () =>
                {
                    WriteErrorLog(Msg, ex);
                };

                Action writeServerLog = () =>
                {
                    WriteServerLog(logId, Msg, ex.Message, MethodNm, stackTrace, parameterStr);
                };

                // Parallel.Invoke returns only after both actions finish, so by the return the
                // server send has either completed or failed and been logged.
                System.Threading.Tasks.ParallelOptions ops = new System.Threading.Tasks.ParallelOptions();
                ops.MaxDegreeOfParallelism = 2;
                System.Threading.Tasks.Parallel.Invoke(ops, writeLocalLog, writeServerLog); //并发式方式处理写日志

                // The result is Msg followed directly by the error-code label and the log id in
                // parentheses.
                return string.Format("{0}错误码({1})", Msg, logId); //返回前端显示
            }
            catch (Exception exl)
            {
                JLogger.Current.Error("操作日志方法ErrorLogHandle异常", exl);
                return exl.Message;
            }
        }

        /// <summary>
        /// 硬件列表初始化
        /// </summary>
        private static void InitHardWareInfo()
        {
            //CPU
            hardWareList.Add("Win32_Processor", new string[] { "UniqueId", "ProcessorId", "DeviceID" });

            //硬盘
            hardWareList.Add("Win32_DiskDrive", new string[] { "Model", "Signature", "FirmwareRevision" });

            //主板
            hardWareList.Add("Win32_BaseBoard", new string[] { "Model", "Product", "SerialNumber" });

            //显卡
            hardWareList.Add("Win32_VideoController", new string[] { "DriverDate", "DriverVersion" });

            //MAC地址
            hardWareList.Add("Win32_NetworkAdapterConfiguration", new string[] { "IPEnabled" });
        }

        /// <summary>
        /// 唯一码生成，UniqueCode,CodeDtl
        /// </summary>
        private static void GenerateUniqueCode()
        {
            // On failure, UniqueCode and CodeDtl stay null, and that null is then sent with every
            // server log.
            try
            {
                // sbs[0] holds the raw hardware values concatenated; sbs[1] holds the same values
                // with labels.
                var sbs = GetCompuerUnCode();

                var compresult = sbs[0].ToString();

                // MD5 reduces the concatenated values, whatever their length, to 16 bytes, which
                // GetHexString then formats.
                var code = System.Text.Encoding.UTF8.GetBytes(compresult);
                var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                var md5code = md5.ComputeHash(code);


                UniqueCode = GetHexString(md5code);
                CodeDtl = sbs[1].ToString();
            }
            catch (Exception ex)
            {
                JLogger.Current.Error("操作日志方法GenerateUniqueCode异常", ex);
            }
        }

        /// <summary>
        /// 获取计算机硬件信息
        /// </summary>
        /// <returns></returns>
        private static StringBuilder[] GetCompuerUnCode()
        {
            // Returns whatever was gathered even if WMI fails partway, since the catch only logs.
            var sbs = new StringBuilder[2] { new StringBuilder(), new StringBuilder() };
            var mc = new ManagementClass();

            try
            {
                foreach (var item in hardWareList)
                {
                    // One ManagementClass is reused; only its path changes between WMI classes.
                    mc.Path = new ManagementPath(item.Key);
                    var instances = mc.GetInstances();

                    foreach (var attItem in item.Value)
                    {
                        // For each property, instances are scanned until one gives a non-empty
                        // value, and the break keeps only that first value. A machine with two
                        // disks therefore contributes the model of just one of them.
                        foreach (ManagementObject attInstance in instances)
                        {
                            var tempCompUniCode = string.Empty;
                            var tempCompUniCodeDtl = string.Empty;

                            // The adapter entry works differently: its property serves only as a
                            // filter, and an adapter with IP enabled contributes its MAC address
                            // instead.
                            if (attItem.Equals("ipenabled", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (Convert.ToString(attInstance[attItem]).Equals("true", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    tempCompUniCode = Convert.ToString(attInstance["MACAddress"]).Trim();
                                    tempCompUniCodeDtl = string.Format("MACAddress：{0}", tempCompUniCode);
                                    // MAC and IP are overwritten by each IP-enabled adapter
                                    // scanned, until one yields a non-empty MAC and ends the scan.
                                    // IP takes the first address of that adapter.
                                    MAC = tempCompUniCode;
                                    var ips = attInstance["IPAddress"] as string[];
                                    if (ips != null)
                                    {
                                        IP = ips[0];
                                    }
                                }
                            }
                            else
                            {
                                tempCompUniCode = Convert.ToString(attInstance[attItem]).Trim();
                                // Example: a disk model X gives the detail
                                // "[(Win32_DiskDrive)Model]：X".
                                tempCompUniCodeDtl = string.Format("[({2}){0}]：{1}", attItem, tempCompUniCode, item.Key);
                            }

                            if (!string.IsNullOrEmpty(tempCompUniCode))
                            {
                                sbs[0].Append(tempCompUniCode);
                                sbs[1].Append(tempCompUniCodeDtl);
                                break;
                            }
                        }
                    }
                }

                // Only the first operating-system instance is read. OS becomes its caption
                // followed by the architecture in parentheses.
                mc.Path = new ManagementPath("Win32_OperatingSystem");
                var tempManaObj = mc.GetInstances().GetEnumerator();
                tempManaObj.MoveNext();
                var instObj = (ManagementObject)tempManaObj.Current;

                OS = string.Format("{0}({1})", Convert.ToString(instObj["Caption"]), Convert.ToString(instObj["OSArchitecture"]).Trim());
            }
            catch (Exception ex)
            {
                JLogger.Current.Error("操作日志方法GetCompuerUnCode异常", ex);
            }

            return sbs;
        }

        /// <summary>
        /// 获取Hex字符串（用于UniqueCode签名）
        /// </summary>
        /// <param name="bt"></param>
        /// <returns></returns>
        private static string GetHexString(byte[] bt)
        {
            // Each byte becomes two uppercase hex digits, high nibble first, and a dash follows
            // every second byte except the last. For 0xAB, nibbles 10 and 11 plus 55 give 'A' and
            // 'B'. A 16-byte MD5 hash becomes eight 4-digit groups joined by seven dashes, 39
            // characters in all.
            string str = string.Empty;
            for (int i = 0; i < bt.Length; i++)
            {
                int bi = bt[i];
                int s = bi & 0xf;
                int ss = ((bi >> 4) & 0xf);

                if (ss > 9)
                    str += ((char)(ss - 10 + 65)).ToString();
                else
                    str += ss.ToString();

                if (s > 9)
                    str += ((char)(s - 10 + 65)).ToString();
                else
                    str += s.ToString();

                if (((i + 1) != bt.Length) && (((i + 1) % 2) == 0))
                {
                    str += "-";
                }

            }
            return str;
        }
    }

    /// <summary>
    /// 上传工具
    /// </summary>
    public class AliUploader
    {
        /// <summary>
        /// Created on first use by OssClienter and then reused by every call on this instance.
        /// </summary>
        private Aliyun.OSS.OssClient _ossClienter;

        /// <summary>
        /// Whatever is assigned, the getter returns it in lower case.
        /// </summary>
        public string Bucket
        {
            get
            {
                string bucket = _c.IfNull(_bucket);
                return bucket.ToLower();
            }
            set { _bucket = value; }
        }

        protected Aliyun.OSS.OssClient OssClienter
        {
            get
            {
                // The client is built once per AliUploader instance against one fixed regional
                // endpoint; the plain URLs below use the same region.
                if (_ossClienter == null)
                {
                    string key = "YOUR_ACCESS_KEY_ID";
                    string serect = "YOUR_ACCESS_KEY_SECRET";

                    _ossClienter = new Aliyun.OSS.OssClient("http://oss-cn-qingdao.aliyuncs.com"
                        , key
                        , serect);
                }
                return _ossClienter;
            }
        }

        /// <summary>
        /// 图片上传到阿里云
        /// </summary>
        /// <param name="subFolder">上传的文件夹</param>
        /// <param name="fileName">上传的文件名称</param>
        /// <param name="contentType">数据流类型</param>
        /// <param name="fs">数据流</param>
        /// <returns>上传成功后OSS url地址</returns>
        public string ImageUpload(string subFolder, string fileName, string contentType, System.IO.Stream fs)
        {
            Aliyun.OSS.ObjectMetadata objMetaData = new Aliyun.OSS.ObjectMetadata() { ContentType = contentType };
            // Backslashes become slashes and trailing slashes are dropped, so "img\a/" becomes
            // "img/a".
            string filePath = _c.IfNull(subFolder).Replace(@"\", "/");
            while (filePath.EndsWith("/") && filePath.Length > 0)
            {
                filePath = filePath.Remove(filePath.Length - 1);
            }
            // The stored name is generated and keeps only the original extension, so the caller's
            // file name does not become the key.
            fileName = Coder.GenerateUniqueCode() + "." + FileUtil.GetExtName(fileName);
            // TrimStart drops the leading slash that an empty folder would leave, so the key is
            // then just the file name.
            filePath = string.Format("{0}/{1}", filePath, fileName).TrimStart('/');

            try
            {
                var putRet = OssClienter.PutObject(Bucket, filePath, fs, objMetaData);

                // If the bucket ACL has no grants, a signed link that expires after five minutes
                // is returned; otherwise a plain URL on the bucket's host.
                var aclInfo = OssClienter.GetBucketAcl(Bucket);

                string ret = string.Empty;
                if (!aclInfo.Grants.Any())
                {
                    ret = OssClienter.GeneratePresignedUri(Bucket, filePath, DateTime.Now.AddMinutes(5)).AbsoluteUri;
                }
                else
                {
                    ret = string.Format(@"https://{0}.oss-cn-qingdao.aliyuncs.com/{1}", Bucket, filePath);
                }

                return ret;
            }
            catch (Exception ex)
            {
                // Failures are logged and yield an empty string, so callers must check the result
                // rather than catch an exception.
                JLogger.Current.Error("AliUploader.ImageUnload", "上传图片到阿里云失败!", ex);
            }

            return "";
        }

        /// <summary>
        /// 语音上传到阿里云
        /// </summary>
        /// <param name="newName">上传的语音文件的名称</param>
        /// <param name="pathStr">上传文件的路径</param>
        /// <returns>上传成功后OSS url地址</returns>
        public string SoundUpLoad(string newName, string pathStr)
        {
            try
            {
                Loger.WriteLog("文件上传参数: " + newName + ", " + pathStr);

                // Keys go under the sounds folder; leading slashes in newName are removed so the
                // key has no double slash.
                var key = "sounds/" + newName.TrimStart('/');
                
                // This overload uploads the local file at pathStr rather than a stream.
                var putRet = OssClienter.PutObject(Bucket, key, pathStr);

                var aclInfo = OssClienter.GetBucketAcl(Bucket);

                string ret = string.Empty;
                if (!aclInfo.Grants.Any())
                {
                    ret = OssClienter.GeneratePresignedUri(Bucket, key, DateTime.Now.AddMinutes(5)).AbsoluteUri;
                }
                else
                {
                    ret = string.Format(@"https://{0}.oss-cn-qingdao.aliyuncs.com/{1}", Bucket, key);
                }

                return ret;
            }
            catch (Exception ex)
            {
                JLogger.Current.Error("AliUploader.FileUpLoad", "上传文件到阿里云失败!", ex);
            }

            return string.Empty;
        }

        public bool ImageDelete(string url)
        {
            // A url for which _v.IsEmpty holds counts as nothing to delete and returns true.
            if (_v.IsEmpty(url))
            {
                return true;
            }
            else
            {
                //处理过程 如果url不为空 需要 去除域名信息 再进行删除 
                string host = string.Format(@"https://{0}.oss-cn-qingdao.aliyuncs.com/", Bucket);
                // The bucket host prefix is removed case-insensitively to get the object key.
                string path = url.StartsWith(host, StringComparison.OrdinalIgnoreCase) ? url.Substring(host.Length) : url;

                // An unchanged length means the prefix was absent, so the url points elsewhere and
                // true is returned without any delete call.
                if (path.Length == url.Length)  //说明不是阿里云机制的图片
                {
                    return true;
                }

                try
                {
                    OssClienter.DeleteObject(Bucket, path);
                }
                catch
                {
                    // Only a failed delete call returns false.
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// 上传图片到阿里云
        /// </summary>
        /// <param name="subFolder">上传的文件夹</param>
        /// <param name="fileName">上传的文件名称</param>
        /// <param name="remark">备注</param>
        /// <param name="contentType">数据流类型</param>
        /// <param name="fs">数据流</param>
        /// <returns>上传成功后OSS url地址</returns>
        public string Upload(string subFolder, string fileName, string remark, string contentType, Stream fs)
        {
            // Uses the same key building and URL choice as ImageUpload.
            Aliyun.OSS.ObjectMetadata objMetaData = new Aliyun.OSS.ObjectMetadata();
            objMetaData.ContentType = contentType;


            var filePath = _c.IfNull(subFolder).Replace(@"\", "/");
            while (filePath.EndsWith("/") && filePath.Length > 0)
            {
                filePath = filePath.Remove(filePath.Length - 1);
            }


            fileName = Coder.GenerateUniqueCode() + "." + FileUtil.GetExtName(fileName);

            filePath = string.Format("{0}/{1}", filePath, fileName).TrimStart('/');

            try
            {
                Aliyun.OSS.PutObjectResult putRet = OssClienter.PutObject(Bucket, filePath, fs, objMetaData);


                Aliyun.OSS.AccessControlList aclInfo = OssClienter.GetBucketAcl(Bucket);

                string ret = string.Empty;
                if (!aclInfo.Grants.Any())
                {
                    ret = OssClienter.GeneratePresignedUri(Bucket, filePath, DateTime.Now.AddMinutes(5)).AbsoluteUri;
                }
                else
                {
                    ret = string.Format(@"https://{0}.oss-cn-qingdao.aliyuncs.com/{1}", Bucket, filePath);
                }

                return ret;
            }
            catch (Exception ex)
            {
                JLogger.Current.Error("AliUploader.Upload", "上传图片到阿里云失败!", ex);
            }

            return "";
        }

        /// <summary>
        /// Default bucket name; Bucket returns it in lower case.
        /// </summary>
        private string _bucket = "belremex";
    }

    /// <summary>
    /// 针对ERP通信，shardId和调用链接保留。
    /// </summary>
    public class BelreMexERPServerCaller
    {
        /// <summary>
        /// Of these two endpoint names, the HTTPS one is used when the target url contains "https"
        /// in any letter case.
        /// </summary>
        private readonly string END_POINT_NAME = "EComSOADataGeter";

        private readonly string END_POINT_NAME_HTTPS = "XunPeiSOADataGeter";

        /// <summary>
        /// The shard id is passed to the caller factory and also set as the caller's RentId.
        /// </summary>
        private int _targetSID = -1;
        /// <summary>
        /// ERP站点
        /// </summary>
        private string _targetUrl = "";
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="shardId">站点Id</param>
        /// <param name="url">服务入口URL</param>
        public BelreMexERPServerCaller(int shardId, string url)
        {
            _targetSID = shardId;
            _targetUrl = url;
        }

        /// <summary>
        /// 调用入口地址
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <returns></returns>
        public Zenberex.BelreMex.Contract.Data.ResponsePacket Entrance(Zenberex.BelreMex.Contract.Data.RequestPacket request)
        {
            // The finally block runs on every path and reads response, so each path must assign it
            // before leaving.
            Zenberex.BelreMex.Contract.Data.ResponsePacket response = null;
            System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
            watch.Start();
            try
            {
                // A new caller is created for each request from the shard id.
                BelreMex.Service.Utils.ICaller caller = BelreMex.Service.Utils.ServiceCallerFactory.Create(
                    BelreMex.Service.Utils.CallerType.Community, _targetSID, 3);
                caller.EndPointName = _targetUrl.ToLower().Contains("https") ? END_POINT_NAME_HTTPS : END_POINT_NAME;
                caller.RentId = _targetSID;
                caller.ServiceUrl = _targetUrl;
                response = caller.Entrance(request);
                return response;
            }
            catch (Exception e)
            {
                // Connection or call failures come back as a packet with State -1 instead of an
                // exception.
                response = new Zenberex.BelreMex.Contract.Data.ResponsePacket(-1, string.Format("0:汽配云服务接口无法连接[{0}]", e.Message));
                return response;
            }
            finally
            {
                watch.Stop();
                String consoleMsg = string.Format("汽配云服务[{0}]请求时间花销：{1}毫秒", _targetUrl, watch.ElapsedMilliseconds);
                // The log entry holds the request text and the response's state, message and
                // elapsed time as JSON, wrapped in an Exception passed to the logger.
                Exception ex = new Exception(string.Format("{0}\r\n请求包:{1}\r\n服务端响应时间:{2}", consoleMsg, request.ToString(), XFrame.Json.JsonUtil.ObjectToJson(new Dictionary<String, Object>() { { "State", response.State }, { "Message", response.Message }, { "ElapsedTime", response.ElapsedTime } })));
                XFrame.Data.JLogger.Current.Debug("汽配云服务请求入口", consoleMsg, ex);
                // Calls taking 5000 ms or more are also logged as errors.
                if (watch.ElapsedMilliseconds >= 5000)
                {
                    consoleMsg = string.Format("汽配云服务[{0}]请求时间花销超过5秒：{1}毫秒", _targetUrl, watch.ElapsedMilliseconds);
                    XFrame.Data.JLogger.Current.Error("汽配云服务请求入口", consoleMsg, ex);
                }
                // The request id is added to the message of any failed response. The object was
                // already returned by reference, so the caller sees the changed message.
                if (response.State < 0)
                {
                    response.Message = response.Message + "\r\n请求ID:" + request.Id;
                }
            }
        }
    }
}

namespace JalnoVan.Entity
{
    /// <summary>
    /// 网络连接用户
    /// </summary>
    public class SocketConnectInfo
    {
        /// <summary>
        /// 应用程序代码
        /// </summary>
        public string AppCode { get; set; }
        /// <summary>
        /// 应用程序名称
        /// </summary>
        public string AppName { get; set; }
        /// <summary>
        /// web套接字
        /// </summary>
        public Fleck.IWebSocketConnection SocketConn { get; set; }
        /// <summary>
        /// DCSUserId
        /// </summary>
        public int DCSUserId { get; set; }
    }
}

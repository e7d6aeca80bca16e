namespace JalnoVan
{
    #region 枚举
    /// <summary>
    /// 端口类型
    /// </summary>
    public enum PortType
    {
        /// <summary>
        /// 端口类型TCP
        /// </summary>
        TCP,
        /// <summary>
        /// 端口类型UDP
        /// </summary>
        UDP,
    }
    #endregion
}

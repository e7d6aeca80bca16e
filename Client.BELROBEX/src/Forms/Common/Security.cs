using XFrame.Util;

namespace Client.BELROBEX.Forms.Common
{
    /// <summary>
    /// 页面参数解密，与 Coder.Decrypt 相同
    /// </summary>
    public class Security
    {
        /// <summary>
        /// 解密加密传入的参数(isencrypt 为 1)
        /// </summary>
        public string DecryptQueryString(string text)
        {
            return Coder.Decrypt(text);
        }

        /// <summary>
        /// 解码连锁标识 _ccd，空串为空串
        /// </summary>
        public string Decode(string text)
        {
            return string.IsNullOrEmpty(text) ? "" : Coder.Decrypt(text);
        }
    }
}

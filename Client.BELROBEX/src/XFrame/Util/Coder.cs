/*
 * Decrypts Base64 DES text back to a UTF-8 string, and makes unique codes. Decrypt builds its
 * 8-byte key from the first eight characters of a fixed string and uses a fixed IV. Any failure,
 * such as null input, bad Base64 or bad padding, returns an empty string instead of throwing.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace XFrame.Util
{
    public static class Coder
    {
        /// <summary>
        /// DES解密，与 BLLBarCode.DesEncrypt 的默认密钥和向量相同；不能解密时为空串
        /// </summary>
        public static string Decrypt(string text)
        {
            try
            {
                byte[] desKey = Encoding.UTF8.GetBytes("YOUR_DES_KEY_HERE".Substring(0, 8));
                byte[] desIV = new byte[] { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
                byte[] input = Convert.FromBase64String(text);
                using (MemoryStream mStream = new MemoryStream())
                using (CryptoStream cStream = new CryptoStream(mStream, new DESCryptoServiceProvider().CreateDecryptor(desKey, desIV), CryptoStreamMode.Write))
                {
                    cStream.Write(input, 0, input.Length);
                    // Flushing the final block strips the padding. A wrong key or corrupt data
                    // usually fails here and falls through to the catch.
                    cStream.FlushFinalBlock();
                    return Encoding.UTF8.GetString(mStream.ToArray());
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 唯一码
        /// </summary>
        public static string GenerateUniqueCode()
        {
            // 32 hex digits with no dashes.
            return Guid.NewGuid().ToString("N");
        }
    }
}

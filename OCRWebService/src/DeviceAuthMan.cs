/*
 * Decides whether this machine holds a valid hardware authorization. CheckAuthKey builds a string
 * from a list of letters and fetches an AuthKey from DeviceAuth.CheckHardwareId, caching it after
 * the first success. It then requires three matches: the MD5 of that string, a prefix of the
 * stored key, and the MD5 of the key joined with the string. Any mismatch or exception yields
 * false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using HostingAuth;

namespace OCRWebService
{
    public static class DeviceAuthMan
    {
        /// <summary>
        /// The key is kept across calls and refetched only while it is still null, so a failed
        /// lookup is retried on the next call.
        /// </summary>
        static AuthKey authKey = null;
        /// <summary>
        /// 验证硬件权限
        /// </summary>
        /// <returns></returns>
        public static bool CheckAuthKey()
        {
            List<string> div = new List<string>();
            div.Add("P");
            div.Add("L");
            div.Add("A");
            div.Add("C");
            div.Add("E");
            div.Add("H");
            div.Add("O");
            div.Add("L");
            div.Add("D");
            div.Add("E");
            div.Add("R");

            var authKeyStr = "AUTH_KEY_PLACEHOLDER";

            try
            {
                var divStr = "";
                foreach (var item in div)
                {
                    divStr += item;
                }
                if (null == authKey)
                {
                    authKey = DeviceAuth.CheckHardwareId(div);
                }
                if (null != authKey)
                {
                    if (!GetMD5Hash(divStr).Equals(authKey.keyHash))
                    {
                        return false;
                    }
                    // Substring throws when authLength exceeds the stored key's length, and the
                    // catch below turns that into false.
                    if (!authKeyStr.Equals(authKey.authKey.Substring(0, authKey.authLength)))
                    {
                        return false;
                    }
                    var p1 = GetMD5Hash(authKeyStr + divStr);
                    if (!p1.Equals(authKey.authKeyHash))
                    {
                        return false;
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        static string GetMD5Hash(string value)
        {
            MD5 md5 = MD5.Create();
            // The bytes come from Encoding.Default, so the hash depends on the process's default
            // encoding; the output is 32 lowercase hex characters.
            byte[] buf = md5.ComputeHash(Encoding.Default.GetBytes(value));
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < buf.Length; i++)
            {
                sb.Append(buf[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }
}

/*
 * Binds a list of key strings to this machine's processor ID read through WMI. CheckHardwareId
 * joins the keys with no separator, reads the ID, and returns an AuthKey holding an MD5 hex digest
 * of the keys alone and one of the ID followed by the keys.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Management;

namespace HostingAuth
{
    public class DeviceAuth
    {
        public static AuthKey CheckHardwareId(List<string> keylist)
        {
            AuthKey authkey = new AuthKey();

            string processer_id = GetProcesserID();

            string keyLists = "";
            foreach(string s in keylist )
            {
                keyLists += s;
            }

            authkey.keyHash = GetMD5Hash(keyLists);

            // The first authLength characters of authKey are the processor ID and the rest is the
            // joined keys.
            authkey.authLength = processer_id.Length;
            authkey.authKey = processer_id + keyLists;

            authkey.authKeyHash = GetMD5Hash(processer_id + keyLists);

            return authkey;
        }

        private static string GetProcesserID()
        {
            ManagementObjectCollection mobject = null;
            ManagementObjectSearcher mysearcher = new ManagementObjectSearcher("Select * From Win32_processor");
            mobject = mysearcher.Get();
            string num = "";
            // If there are several processors, the last one enumerated sets the ID. If there are
            // none, an empty string is returned.
            foreach (ManagementObject mo in mobject)
            {
                num = mo["ProcessorID"].ToString();
            }
            return num;
        }

        /// <summary>
        /// 获取字符串的MD5值，返回一个长度为32位的字符串
        /// </summary>
        public static string GetMD5Hash(string value)
        {
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            // Encoding.Default can differ between systems, so non-ASCII input may hash differently
            // on another machine.
            byte[] hashByte = md5.ComputeHash(System.Text.Encoding.Default.GetBytes(value));
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < hashByte.Length; i++)
            {
                // "x2" writes each byte as two lowercase hex digits, for example 0x0A becomes
                // "0a".
                sb.Append(hashByte[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }
}

/*
 * Plain data holder for a machine-bound key hash and its parts.
 */
namespace HostingAuth
{
    public class AuthKey
    {
        public string keyHash;
        public int authLength;
        public string authKey;
        public string authKeyHash;
    }
}

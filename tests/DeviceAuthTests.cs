/*
 * Unit tests for HostingAuth's device licensing check that CheckHardwareId builds an AuthKey whose
 * fields agree with each other and with the joined keys, and that CheckAuthKey reports false on
 * this machine.
 */
using System.Collections.Generic;
using HostingAuth;
using Xunit;

namespace OCRWebService.Tests
{
    public class DeviceAuthTests
    {
        [Fact]
        public void CheckHardwareIdKeysTheProcessorIdWithTheJoinedKeys()
        {
            AuthKey key = DeviceAuth.CheckHardwareId(new List<string> { "ab", "c" });

            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", key.keyHash);
            Assert.NotEqual(0, key.authLength);
            // The keys "ab" and "c" join to "abc", so authKey is authLength characters followed by
            // those three, giving a length of authLength + 3.
            Assert.Equal(key.authLength + 3, key.authKey.Length);
            Assert.EndsWith("abc", key.authKey);
            Assert.Equal(DeviceAuth.GetMD5Hash(key.authKey), key.authKeyHash);
        }

        [Fact]
        public void CheckAuthKeyRefusesThisUnlicensedMachine()
        {
            Assert.False(DeviceAuthMan.CheckAuthKey());
        }
    }
}

using System;
using System.Linq;
using System.Security.Cryptography;
using Xunit;
using Zenvatix.Matter.Core.Utilities.Cryptography;
using Zenvatix.Matter.Core.Utilities.Icd;

namespace Zenvatix.Tests.Control
{
    /// <summary>
    /// An ICD check-in as the device builds it: HMAC nonce of the counter, then the counter under AES-CCM.
    /// </summary>
    public class CheckInTests
    {
        [Fact]
        public void ACheckInGivesItsCounterAndATamperedOneIsRefused()
        {
            byte[] key = RandomNumberGenerator.GetBytes(16);
            byte[] counter = BitConverter.GetBytes(41u);
            byte[] nonce = HMACSHA256.HashData(key, counter).Take(13).ToArray();
            byte[] payload = nonce.Concat(Encryption.EncryptData(key, counter, nonce, [])).ToArray();

            Assert.True(CheckInMessage.TryParse(payload, key, out uint parsed));
            Assert.Equal(41u, parsed);
            payload[^1] ^= 1;
            Assert.False(CheckInMessage.TryParse(payload, key, out _));
        }
    }
}

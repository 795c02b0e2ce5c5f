/*
 * The keys of one secured session, as derived by Crypto.CreateSessionKeys: I2rKey encrypts what
 * the controller sends, R2iKey decrypts what the device sends.
 */
namespace Zenvatix.Matter.Core.Utilities.Cryptography
{
    public class EncryptionKeys
    {
        public byte[] I2rKey { get; private set; }
        public byte[] R2iKey { get; private set; }
        public byte[] DeviceAttestationChallenge { get; private set; }

        public EncryptionKeys(byte[] i2rKey, byte[] r2iKey, byte[] deviceAttestationChallenge)
        {
            I2rKey = i2rKey;
            R2iKey = r2iKey;
            DeviceAttestationChallenge = deviceAttestationChallenge;
        }
    }
}

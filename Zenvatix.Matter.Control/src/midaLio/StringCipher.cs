/*
 * Turns a Base64 string into text by XOR with a fixed 8-byte key. The static constructor fills the
 * key from the seed's bytes, lowest byte first. Decode XORs byte i with key[i mod 8] and reads the
 * result as UTF-8.
 */
namespace midaLio
{
    internal static class StringCipher
    {
        private static readonly byte[] Key;
        static StringCipher()
        {
            long seed = 7034114385829374344L;
            Key = new byte[8];
            for (int i = 0; i < Key.Length; i++)
            {
                Key[i] = (byte)seed;
                seed >>= 8;
            }
        }

        public static string Decode(string text)
        {
            byte[] bytes = System.Convert.FromBase64String(text);
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] ^= Key[i & 7];
            }
            return System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }
    }
}

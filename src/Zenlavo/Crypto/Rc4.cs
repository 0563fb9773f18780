namespace Zenlavo.Crypto {
    using System;
    using System.Text;

    /// <summary>
    /// RC4 XORs the data with a key-derived keystream, so the one Apply both encrypts and decrypts.
    /// </summary>
    public static class Rc4 {
        public static string Encrypt(string text, string key) {
            return Convert.ToBase64String(Apply(Encoding.UTF8.GetBytes(text), key));
        }

        /// <summary>
        /// Throws FormatException when text is not valid Base64.
        /// </summary>
        public static string Decrypt(string text, string key) {
            return Encoding.UTF8.GetString(Apply(Convert.FromBase64String(text), key));
        }

        private static byte[] Apply(byte[] data, string key) {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            byte[] state = new byte[256];
            for (int i = 0; i < 256; i++) {
                state[i] = (byte)i;
            }
            for (int i = 0, j = 0; i < 256; i++) {
                // An empty key gives keyBytes.Length zero, so this modulo throws
                // DivideByZeroException.
                j = (j + state[i] + keyBytes[i % keyBytes.Length]) & 255;
                (state[i], state[j]) = (state[j], state[i]);
            }
            byte[] result = new byte[data.Length];
            // The output is as long as the input; empty data gives an empty result.
            for (int n = 0, i = 0, j = 0; n < data.Length; n++) {
                i = (i + 1) & 255;
                j = (j + state[i]) & 255;
                (state[i], state[j]) = (state[j], state[i]);
                result[n] = (byte)(data[n] ^ state[(state[i] + state[j]) & 255]);
            }
            return result;
        }
    }
}

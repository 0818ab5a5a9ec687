/*
 * Encrypts UTF-8 text with TripleDES in ECB mode with PKCS7 padding, keyed by the 16-byte MD5 hash
 * of a key string, and returns Base64; MD5ToText reverses it. The Multi methods chain several
 * keys, and Equals compares by encrypting again.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Client.Components.Utilities {
    public static class MD5 {
        public static string TextToMD5(string value, string key) {

            String returnValue = "";

            // Null or empty input returns "" without encrypting.
            if (String.IsNullOrEmpty(value))
                return returnValue;

            byte[] valueBytes = UTF8Encoding.UTF8.GetBytes(value);

            using (System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider()) {
                // The 16-byte MD5 digest serves as a two-key TripleDES key.
                byte[] keyHash = md5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                using (TripleDESCryptoServiceProvider desMD5 = new TripleDESCryptoServiceProvider {
                    Key = keyHash,
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7,
                }) {
                    var transform = desMD5.CreateEncryptor();
                    // PKCS7 always adds 1 to 8 padding bytes, so 5 bytes of text become one 8-byte
                    // block, which is 12 Base64 characters.
                    var result = transform.TransformFinalBlock(valueBytes, 0, valueBytes.Length);
                    returnValue = Convert.ToBase64String(result, 0, result.Length);

                }
            }


            return returnValue;

        }

        public static string MD5ToText(string value, string key) {

            String returnValue = "";


            if (String.IsNullOrEmpty(value))
                return returnValue;

            // Throws FormatException when value is not Base64; a wrong key or altered data usually
            // fails at the padding check with a CryptographicException.
            byte[] valueBytes = Convert.FromBase64String(value);

            using (System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider()) {
                byte[] keyHash = md5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));

                using (TripleDESCryptoServiceProvider desMD5 = new TripleDESCryptoServiceProvider {
                    Key = keyHash,
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7,
                }) {
                    var transform = desMD5.CreateDecryptor();
                    var result = transform.TransformFinalBlock(valueBytes, 0, valueBytes.Length);
                    returnValue = UTF8Encoding.UTF8.GetString(result);
                }
            }

            return returnValue;

        }

        public static bool Equals(string _md5, String text, string key) {
            // Two empty inputs count as equal; ECB gives the same output for the same text and
            // key, so encrypting again and comparing strings works.
            if (String.IsNullOrEmpty(_md5) && String.IsNullOrEmpty(text))
                return true;
            return _md5 == MD5.TextToMD5(text, key);
        }

        public static String MultiTextToMD5(string value, params string[] keys) {
            String _value = value;
            foreach (var item in keys) {
                _value = TextToMD5(_value, item);
            }
            return _value;
        }


        public static String MultiMD5ToText(string value, params string[] keys) {
            String _value = value;

            // Keys are undone in reverse order: text encrypted with keys a then b is decrypted
            // with b then a.
            foreach (var item in keys.Reverse()) {
                _value = MD5ToText(_value, item);
            }

            return _value;
        }
    }
}

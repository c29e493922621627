/*
 * Reversibly encrypts and decrypts strings with TripleDES. Both methods hash the same fixed text
 * with MD5 to get a 16-byte key, use ECB mode with PKCS7 padding, and exchange ciphertext as
 * Base64. decrypt reverses encrypt only while both keep identical key text and settings.
 */
using System.Security.Cryptography;
using System.Text;

namespace tordabex.Services
{
    public static class EncryptService
    {
        /// <summary>
        /// Changing this text changes the derived key, after which strings encrypted earlier no
        /// longer decrypt.
        /// </summary>
        private static string keyText = "ENCRYPTION_KEY_PLACEHOLDER";

        public static string encrypt(string originalText)
        {
            // A null originalText throws ArgumentNullException here.
            byte[] originalBytes = UTF8Encoding.UTF8.GetBytes(originalText);
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                // MD5 yields 16 bytes, which TripleDES accepts as a two-part key; ECB uses no IV,
                // so none is set.
                byte[] keyBytes = md5.ComputeHash(UTF8Encoding.UTF8.GetBytes(keyText));
                using (TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider()
                {
                    Key = keyBytes,
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7
                })
                {
                    ICryptoTransform transform = tripleDes.CreateEncryptor();

                    // PKCS7 pads to the 8-byte block and always adds at least one byte: 5 input
                    // bytes become 8, and 8 become 16, which Base64 writes as 24 characters.
                    byte[] result = transform.TransformFinalBlock(originalBytes, 0, originalBytes.Length);
                    return System.Convert.ToBase64String(result, 0, result.Length);
                }
            }

        }

        public static string decrypt(string encryptedText)
        {
            // Throws FormatException when the text is not valid Base64.
            byte[] encryptedBytes = System.Convert.FromBase64String(encryptedText);
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                byte[] keyBytes = md5.ComputeHash(UTF8Encoding.UTF8.GetBytes(keyText));
                using (TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider()
                {
                    Key = keyBytes,
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7
                })
                {
                    ICryptoTransform transform = tripleDes.CreateDecryptor();

                    // A different key or altered ciphertext normally fails the padding check and
                    // throws CryptographicException.
                    byte[] result = transform.TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length);
                    return Encoding.UTF8.GetString(result);
                }
            }

        }
    }
}

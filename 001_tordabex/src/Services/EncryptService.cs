using System.Security.Cryptography;
using System.Text;

namespace tordabex.Services
{
    public static class EncryptService
    {
        private static string hash = "ENCRYPTION_KEY_PLACEHOLDER";

        public static string encrypt(string originalText)
        {
            byte[] ss = UTF8Encoding.UTF8.GetBytes(originalText);
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                byte[] keyss = md5.ComputeHash(UTF8Encoding.UTF8.GetBytes(hash));
                using (TripleDESCryptoServiceProvider tdsp = new TripleDESCryptoServiceProvider()
                {
                    Key = keyss,
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7
                })
                {
                    ICryptoTransform ct = tdsp.CreateEncryptor();

                    byte[] result = ct.TransformFinalBlock(ss, 0, ss.Length);
                    return System.Convert.ToBase64String(result, 0, result.Length);
                }
            }

        }

        public static string decrypt(string encryptedText)
        {
            byte[] dd = System.Convert.FromBase64String(encryptedText);
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                byte[] keyss = md5.ComputeHash(UTF8Encoding.UTF8.GetBytes(hash));
                using (TripleDESCryptoServiceProvider tdsp = new TripleDESCryptoServiceProvider()
                {
                    Key = keyss,
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7
                })
                {
                    ICryptoTransform ct = tdsp.CreateDecryptor();

                    byte[] result = ct.TransformFinalBlock(dd, 0, dd.Length);
                    return Encoding.UTF8.GetString(result);
                }
            }

        }
    }
}

/*
 * Performs RSA operations with one fixed key held as XML. Encrypt turns a string into
 * comma-separated decimal byte values, and VerifySignedHash checks a SHA-1 based signature over
 * raw bytes.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace RalreNor.Licence
{
    public class RSAClass
    {
        private static string _publicKey = "<RSAKeyValue><Modulus>jfx4iMpIIA/uYrh12C14Od/9aJPbIZLNUz9Ykg+t1czs/GKfpyj1tfZX/F55r8OcwhSJtfvCCExEP5u91bgyzEddbImBOw1McgYkiC+uKq41lR2BdYTd7vw0XEZ/4loQCp6mS2op077n2Us6JaKRYtZ51eIHalZ8XM/EaKR6xoE=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        private static UnicodeEncoding _encoder = new UnicodeEncoding();

        public static string Encrypt(string data)
        {
            var RSAalg = new RSACryptoServiceProvider();
            RSAalg.FromXmlString(_publicKey);
            // UnicodeEncoding yields UTF-16 little-endian, two bytes per character; passing false
            // to Encrypt selects PKCS#1 v1.5 padding.
            var dataToEncrypt = _encoder.GetBytes(data);
            var encryptedByteArray = RSAalg.Encrypt(dataToEncrypt, false).ToArray();

            var length = encryptedByteArray.Count();
            var item = 0;
            var sb = new StringBuilder();
            foreach (var x in encryptedByteArray)
            {
                item++;
                sb.Append(x);

                // The check leaves out the trailing comma, so bytes 12, 0 and 255 become
                // "12,0,255".
                if (item < length)
                    sb.Append(",");
            }

            return sb.ToString();
           }

        /// <summary>
        /// Hashes the data with SHA-1 and checks the signature against it. Only a
        /// CryptographicException is turned into false; any other exception reaches the caller.
        /// </summary>
        public static bool VerifySignedHash(byte[] DataToVerify, byte[] SignedData)
        {
            try
            {
                RSACryptoServiceProvider RSAalg = new RSACryptoServiceProvider();

                RSAalg.FromXmlString(_publicKey);

                // Verify the data using the signature.  Pass a new instance of SHA1CryptoServiceProvider
                // to specify the use of SHA1 for hashing.
                return RSAalg.VerifyData(DataToVerify, new SHA1CryptoServiceProvider(), SignedData);
            }
            catch (CryptographicException e)
            {
                Console.WriteLine(e.Message);

                return false;
            }
        }
    }
}

using System;
using System.Security.Cryptography;
using System.Text;

namespace app2.security{

    /// <summary>
    /// Password hashes and the file cipher. Files are AES-128-CBC with PKCS7 padding: the key is
    /// MD5 of the password and the IV the first 16 bytes of SHA1 of the password (both of the
    /// UTF-8 bytes), so "openssl enc -aes-128-cbc -K md5hex -iv sha1hex(first 32 digits)" makes
    /// the same file.
    /// </summary>
    static class CryptoUtils{

        const int BLOCK_BYTES = 16;

        public static byte[] getSHA1Hash(string s){
            using(SHA1 sha1 = SHA1.Create()){
                return sha1.ComputeHash(Encoding.UTF8.GetBytes(s));
            }
        }

        public static byte[] getMD5Hash(string s){
            using(MD5 md5 = MD5.Create()){
                return md5.ComputeHash(Encoding.UTF8.GetBytes(s));
            }
        }

        /// <summary>
        /// key is the MD5 hash, ivSource the SHA1 hash; only its first 16 bytes are used.
        /// </summary>
        public static byte[] encrypt(byte[] data, byte[] key, byte[] ivSource){
            using(Aes aes = createAes(key, ivSource)){
                using(ICryptoTransform ct = aes.CreateEncryptor()){
                    return ct.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }

        /// <summary>
        /// A wrong key almost always ends in a CryptographicException (bad padding); in the rare
        /// other case the result is garbage that callers reject.
        /// </summary>
        public static byte[] decrypt(byte[] data, byte[] key, byte[] ivSource){
            using(Aes aes = createAes(key, ivSource)){
                using(ICryptoTransform ct = aes.CreateDecryptor()){
                    return ct.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }

        private static Aes createAes(byte[] key, byte[] ivSource){
            byte[] iv = new byte[BLOCK_BYTES];
            Array.Copy(ivSource, iv, BLOCK_BYTES);
            Aes aes = Aes.Create();
            aes.KeySize = 128;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = key;
            aes.IV = iv;
            return aes;
        }
    }
}

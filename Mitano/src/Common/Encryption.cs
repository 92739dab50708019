using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace Mitano.Common {
    /// <summary>
    /// Class to encrypt and decrypt a string
    /// </summary>
    public class Encryption {
        private string passPhrase;          // The passphrase  
        private string saltValue;           // The salt  
        private string hashAlgorithm;       // The hash algorithm  
        private int passwordIterations;     // Number of iterations  
        private string initVector;          // The Init Vector
        private int keySize;

        private byte[] initVectorBytes;
        private byte[] saltValueBytes;
        private byte[] keyBytes;
        private RijndaelManaged symmetricKey;

        public Encryption(string PassPhrase, string SaltValue, string HashAlgorithm, int PasswordIterations, string InitVector, int KeySize) {
            passPhrase = PassPhrase;
            saltValue = SaltValue;
            hashAlgorithm = HashAlgorithm;
            passwordIterations = PasswordIterations;
            initVector = InitVector;
            keySize = KeySize;

            // For the default 128-bit Rijndael block, the IV must be 16 bytes, so initVector must
            // be 16 ASCII characters. ASCII gives one byte per character.
            initVectorBytes = Encoding.ASCII.GetBytes(initVector);
            saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

            // The key is derived deterministically, so Decrypt only works when passphrase, salt,
            // hash algorithm and iteration count match those used to encrypt.
            PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);
            // keySize is in bits and GetBytes takes bytes. For example, 256 gives 32 key bytes.
            // Rijndael accepts 128-, 192- or 256-bit keys.
            keyBytes = password.GetBytes(keySize / 8);

            symmetricKey = new RijndaelManaged();
            symmetricKey.Mode = CipherMode.CBC;
        }

        /// <summary>
        /// With the default PKCS7 padding, output grows to whole 16-byte blocks. A 5-byte plaintext
        /// becomes 16 bytes, which is 24 Base64 characters.
        /// </summary>
        public string Encrypt(string plainText) {
            // Convert our plaintext into a byte array.
            // Let us assume that plaintext contains UTF8-encoded characters.
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);

            // Define memory stream which will be used to hold encrypted data.
            MemoryStream memoryStream = new MemoryStream();

            // Define cryptographic stream (always use Write mode for encryption).
            CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write );

            // Start encrypting.
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);

            // Finish encrypting.
            cryptoStream.FlushFinalBlock();

            // Convert our encrypted data from a memory stream into a byte array.
            byte[] cipherTextBytes = memoryStream.ToArray();
            memoryStream.Close();
            cryptoStream.Close();

            // Convert encrypted data into a base64-encoded string.
            string cipherText = System.Convert.ToBase64String(cipherTextBytes);

            // Return encrypted string.
            return cipherText;
        }

        /// <summary>
        /// cipherText must be the Base64 output of Encrypt under the same parameters. Malformed
        /// Base64 throws FormatException.
        /// </summary>
        public string Decrypt(string cipherText) {

            // Convert our ciphertext into a byte array.
            byte[] cipherTextBytes = System.Convert.FromBase64String(cipherText);
            ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);

            // Define memory stream which will be used to hold encrypted data.
            MemoryStream memoryStream = new MemoryStream(cipherTextBytes);

            // Define cryptographic stream (always use Read mode for decryption).
            CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor,CryptoStreamMode.Read);

            // Since at this point we don't know what the size of decrypted data
            // will be, allocate the buffer long enough to hold ciphertext;
            // plaintext is never longer than ciphertext.
            byte[] plainTextBytes = new byte[cipherTextBytes.Length];

            // Start decrypting.
            int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
            memoryStream.Close();
            cryptoStream.Close();

            // Convert decrypted data into a string. 
            string plainText = Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);

            // Return decrypted string.   
            return plainText;
        }

        /// <summary>
        /// Returns the MD5 hash of a given string
        /// </summary>
        /// <param name="str">The string to be hashed</param>
        public static string GetMd5Hash(string str) {
            Encoder enc = System.Text.Encoding.Unicode.GetEncoder();
            // UTF-16 uses exactly two bytes per char, so the buffer is filled exactly. For
            // example, "ab" gives 4 bytes.
            byte[] source = new byte[str.Length * 2];
            enc.GetBytes(str.ToCharArray(), 0, str.Length, source, 0, true);

            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] computedHash = md5.ComputeHash(source);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < computedHash.Length; i++) {
                // "X2" writes two uppercase hex digits per byte, so the 16-byte hash becomes 32
                // characters.
                sb.Append(computedHash[i].ToString("X2"));
            }
            return sb.ToString();
        }
    }
}

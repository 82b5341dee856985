using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Helpers
{
    /// <summary>
    /// Two independent schemes. Encrypt/Decrypt use a passphrase-derived AES key, so they work on
    /// any machine with the same passphrase. Protect/Unprotect use DPAPI and are bound to this
    /// machine.
    /// </summary>
    public static class StringCrypter
    {
        private const int keysize = 256;

        /// <summary>
        /// The key derivation has no salt and the IV is fixed, so the same text and passphrase
        /// always give the same Base64 output. Decrypt needs the identical passphrase.
        /// </summary>
        public static string Encrypt(string plainText, string passPhrase = "")
        {
            // A null plainText throws ArgumentNullException here.
            byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);

            // Generate password from the passphrase
            using (PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, null))
            {
                // Use 256 bits for the key
                byte[] keyBytes = password.GetBytes(keysize / 8);

                //Use Rijndael for the symmetric key algorithm
                using (RijndaelManaged symmetricKey = new RijndaelManaged())
                {
                    // RijndaelManaged defaults to a 128-bit block with PKCS7 padding. For example,
                    // 5 plaintext bytes pad to 16 ciphertext bytes, which become 24 Base64
                    // characters.
                    symmetricKey.Mode = CipherMode.CBC;

                    // Generate encryptor from the existing key bytes and initialization vector
                    using (ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes))
                    {
                        // define the stream used for encryption
                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            // define the stream used for encryption
                            using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                            {
                                // encrypt bytes
                                cryptoStream.Write(plainBytes, 0, plainBytes.Length);

                                // Finish encrypting
                                cryptoStream.FlushFinalBlock();

                                // Convert encrypted data into a base64-encoded string
                                byte[] cipherBytes = memoryStream.ToArray();
                                return Convert.ToBase64String(cipherBytes);
                            }
                        }
                    }
                }
            }

        }

        public static string Decrypt(string cipherText, string passPhrase = "")
        {
            // Only the empty string short-circuits. Null or invalid Base64 throws, and a wrong
            // passphrase usually fails with a CryptographicException on padding.
            if (cipherText == "") return "";
            // Convert our ciphertext into a byte array
            byte[] cipherBytes = Convert.FromBase64String(cipherText);

            // First, we must create a password, from which the key will be derived.
            // This password will be generated from the specified passphrase.
            using (PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, null))
            {
                // Use 256 bits for the key
                byte[] keyBytes = password.GetBytes(keysize / 8);

                //Use Rijndael for the symmetric key algorithm
                using (RijndaelManaged symmetricKey = new RijndaelManaged())
                {
                    symmetricKey.Mode = CipherMode.CBC;

                    // Generate decryptor from the existing key bytes and initialization
                    using (ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes))
                    {
                        // define the stream used for decryption
                        using (MemoryStream memoryStream = new MemoryStream(cipherBytes))
                        {
                            // Define cryptographic stream (always use Read mode for decryption)
                            using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                            {
                                // Since at this point we don't know what the size of decrypted data will be allocate the buffer long enough to hold ciphertext
                                byte[] plainTextBytes = new byte[cipherBytes.Length];
                                // Read may return fewer bytes than asked, so it is called until the end.
                                int decryptedByteCount = 0, readCount;
                                while ((readCount = cryptoStream.Read(plainTextBytes, decryptedByteCount, plainTextBytes.Length - decryptedByteCount)) > 0)
                                    decryptedByteCount += readCount;

                                return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Must be 16 bytes to match the block size, and must stay the same for Encrypt and
        /// Decrypt. Changing it garbles the first 16 bytes of every previously stored value.
        /// </summary>
        private static readonly byte[] initVectorBytes = Encoding.ASCII.GetBytes("bfoki34df9wys4hy");
        private static readonly byte[] entropy =
            {
                0x0, 0x1, 0x2, 0x3, 0x4
            };
        /// <summary>
        /// With LocalMachine scope, any account on this machine can unprotect the value, but no
        /// other machine can. Unprotect must receive the same optionalEntropy. Null or empty
        /// entropy passes no entropy at all.
        /// </summary>
        public static string Protect(this string clearText,
                                     string optionalEntropy = "aBr4kADabra?No0rmalys??",
                                     DataProtectionScope scope = DataProtectionScope.LocalMachine)
        {
            if (clearText == null)
                throw new ArgumentNullException("clearText");

            byte[] clearBytes = Encoding.UTF8.GetBytes(clearText);
            byte[] optionalEntropyBytes = string.IsNullOrEmpty(optionalEntropy) ? null : Encoding.UTF8.GetBytes(optionalEntropy);
            byte[] encryptedBytes = ProtectedData.Protect(clearBytes, optionalEntropyBytes, scope);

            return Convert.ToBase64String(encryptedBytes);
        }


        /// <summary>
        /// Every failure returns "", including a null argument (its exception is caught below), bad
        /// Base64, wrong entropy or another machine. So "" does not tell a failure apart from a
        /// stored empty value.
        /// </summary>
        public static string Unprotect(this string encryptedText,
                                       string optionalEntropy = "aBr4kADabra?No0rmalys??",
                                       DataProtectionScope scope = DataProtectionScope.LocalMachine)
        {
            try
            {
                if (encryptedText == null)
                    throw new ArgumentNullException("encryptedText");

                if (encryptedText == string.Empty)
                    return "";

                byte[] encryptedBytes = Convert.FromBase64String(encryptedText);
                byte[] optionalEntropyBytes = string.IsNullOrEmpty(optionalEntropy) ? null : Encoding.UTF8.GetBytes(optionalEntropy);
                byte[] clearBytes = ProtectedData.Unprotect(encryptedBytes, optionalEntropyBytes, scope);

                return Encoding.UTF8.GetString(clearBytes);
            }
            catch
            {
            }

            return "";
        }
    }
}

using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace BraviRix
{
    /// <summary>
    /// Derives key material from text and encrypts or decrypts strings with AES; Key and IV are
    /// passed by ref and must be the same for both directions.
    /// </summary>
    public static class AesExtension
    {
        /// <summary>
        /// Initializes the Key (32 bytes) and IV (16 bytes) arrays from the UTF-8 bytes of the given text.
        /// A longer text fills the Key with its first 32 bytes and the IV with the rest (wrapping to the start);
        /// a shorter text is repeated into the Key, and the IV is taken from the reversed Key.
        /// </summary>
        /// <param name="initValue">text the key material is derived from</param>
        /// <param name="Key">the resulting AES key</param>
        /// <param name="IV">the resulting initialization vector</param>
        /// <returns>true on success</returns>
        public static bool InitKey(string initValue, ref byte[] Key, ref byte[] IV) 
        {
            try
            {
                // The sizes fit AES-256: a 32-byte key, and a 16-byte IV to match the AES block
                // size.
                int iKeyArraySize = 32;
                int iIVArraySize = iKeyArraySize / 2;

                Key = new byte[iKeyArraySize];// 256-bit is 32 byte = 256 / 8
                IV = new byte[iIVArraySize];

                // A null or empty text falls back to a fixed built-in text, so the key is never
                // derived from zero bytes.
                if ((initValue == null) || (initValue.Length == 0))
                {
                    initValue = "*GARVIDEX!";
                }

                byte[] initArray = System.Text.Encoding.UTF8.GetBytes(initValue);

                int initValueLength = initArray.Length;

                // The byte count decides the branch, not the character count; one non-ASCII
                // character can take two to four bytes.
                if (iKeyArraySize < initValueLength)
                {
                    System.Array.Copy(initArray, 0, Key, 0, iKeyArraySize);
                    int iRemaining = initValueLength - iKeyArraySize;

                    // Example: with 40 bytes, Key gets bytes 0-31, IV[0..7] gets bytes 32-39 and
                    // IV[8..15] gets bytes 0-7. With more than 48 bytes, only bytes 32-47 go into
                    // the IV and the rest are not used.
                    if (iIVArraySize < iRemaining)
                    {
                        System.Array.Copy(initArray, iKeyArraySize, IV, 0, iIVArraySize);
                    }
                    else
                    {
                        System.Array.Copy(initArray, iKeyArraySize, IV, 0, iRemaining);

                        int iRemainingForIV = iIVArraySize - iRemaining;
                        System.Array.Copy(initArray, 0, IV, iRemaining, iRemainingForIV);
                    }
                }
                else
                {
                    // The loop repeats the whole text only while more than its length is left, so
                    // the tail can stay zero. For example, 10 bytes fill Key[0..29] in three
                    // copies and leave Key[30..31] at 0; 32 bytes copy once.
                    int iRemaining = (iKeyArraySize - initValueLength);
                    int iCopied = 0;
                    int index = 0;
                    do
                    {
                        System.Array.Copy(initArray, index, Key, iCopied, initValueLength);
                        iCopied += initValueLength;
                        iRemaining = iKeyArraySize - iCopied;

                    } while (iRemaining > initValueLength);

                    // The IV is Key[31] down to Key[16], so in the 10-byte example it starts with
                    // two zero bytes.
                    List<byte> keyBytes = new List<byte>(Key);
                    keyBytes.Reverse();

                    System.Array.Copy(keyBytes.ToArray(), 0, IV, 0, iIVArraySize);
                }

                return true;
            }
            catch(Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Encrypts with the Aes defaults, CBC mode and PKCS7 padding. Key must be 16, 24 or 32
        /// bytes and IV 16 bytes, or the setters throw. An empty message is rejected just like
        /// null.
        /// </summary>
        public static byte[] TextToBytes(string message, ref byte[] Key, ref byte[] IV)
        {
            if (message == null || message.Length <= 0)
                throw new ArgumentNullException("message");
            if (Key == null || Key.Length == 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length == 0)
                throw new ArgumentNullException("IV");

            byte[] encrypted;
            // Create an Aes object
            // with the specified key and IV.
            using (System.Security.Cryptography.Aes aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Key = Key;
                aes.IV = IV;

                // Create an encryptor to perform the stream transform.
                System.Security.Cryptography.ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
                
                // Create the streams used for encryption.
                using (System.IO.MemoryStream msEncrypt = new System.IO.MemoryStream())
                {
                    using (System.Security.Cryptography.CryptoStream csEncrypt = new System.Security.Cryptography.CryptoStream(msEncrypt, encryptor, System.Security.Cryptography.CryptoStreamMode.Write))
                    {
                        // StreamWriter encodes as UTF-8 without a byte order mark.
                        using (System.IO.StreamWriter swEncrypt = new System.IO.StreamWriter(csEncrypt))
                        {
                            //Write all data to the stream.
                            swEncrypt.Write(message);
                        }

                        // This reads only after the writer is disposed. Closing the writer closes
                        // the CryptoStream, which then writes the final padded block, and
                        // MemoryStream.ToArray still works after close.
                        encrypted = msEncrypt.ToArray();

                        return encrypted;
                    }
                }
            }
        }
        /// <summary>
        /// Decrypts byteCount bytes starting at index, using the Key and IV that encrypted them. A
        /// wrong key or cut data usually fails with a CryptographicException during the read.
        /// </summary>
        public static string BytesToText(byte[] bytes, int index, int byteCount, ref byte[] Key, ref byte[] IV)
        {
            // Check arguments.
            if (bytes == null || bytes.Length == 0)
                throw new ArgumentNullException("bytes");
            if (Key == null || Key.Length == 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length == 0)
                throw new ArgumentNullException("IV");

            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;

            // Create an Aes object
            // with the specified key and IV.
            using (System.Security.Cryptography.Aes aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Key = Key;
                aes.IV = IV;

                // Create a decryptor to perform the stream transform.
                System.Security.Cryptography.ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                byte[] decryptableBytes = null;
                // The whole array is used without copying; any other range is copied out, and a
                // range past the end makes GetRange throw.
                if ((index == 0) && (byteCount == bytes.Length))
                {
                    decryptableBytes = bytes;
                }
                else
                {
                    decryptableBytes = new List<byte>(bytes).GetRange(index, byteCount).ToArray();
                }
                // Create the streams used for decryption.
                using (MemoryStream msDecrypt = new MemoryStream(decryptableBytes))
                {
                    using (System.Security.Cryptography.CryptoStream csDecrypt = new System.Security.Cryptography.CryptoStream(msDecrypt, decryptor, System.Security.Cryptography.CryptoStreamMode.Read))
                    {
                        // StreamReader defaults to UTF-8, which matches the writer in TextToBytes.
                        using (System.IO.StreamReader srDecrypt = new System.IO.StreamReader(csDecrypt))
                        {
                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();

                            return plaintext;
                        }
                    }
                }
            }
        }
    }
}

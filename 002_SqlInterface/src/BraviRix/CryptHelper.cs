using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace BraviRix
    {
    /// <summary>
    /// All members are static and keep no fields, so each call builds its key and hash objects
    /// anew.
    /// </summary>
    public class CryptHelper
        {

        /// <summary>
        /// Computes the GarvidexCrc for a Byte Array
        /// </summary>
        /// <param name="p">ByteArray</param>
        /// <returns>The GarvidexCrc Value</returns>
        public static UInt16 garvidexCrc(byte[] p)
            {
            // Reflected CRC-16 as used by X.25: start 0xFFFF, polynomial 0x8408, final complement.
            // For example, "123456789" gives 0x906E. Empty input returns 0x0000.
            uint i;                  /* byte counter */
            uint k = 0;           /* data length */
            int count = p.Length;
            uint crc_result;           /* calculated result */

            crc_result = 0xFFFF;       /* init to all ones */

            while ((count = count - 1) >= 0)
                {
                i = p[k];
                k++;
                crc_result = (ushort)(crc_result ^ i);   /* add byte to crc */
                i = 0;
                for (; i < 8; i++)         /* shift thru 8 bits */
                    if ((crc_result & 1) != 0)     /* if the low bit is 1 */
                        {
                        crc_result = (ushort)(crc_result >> 1);   /* shift right */
                        crc_result = (ushort)(crc_result ^ 33800);    /* xor with crc seed 0x8408 */
                        }
                    else
                        {
                        crc_result = (ushort)(crc_result >> 1);   /* else low bit is zero */
                        }
                }

            // The uint complement also sets the upper 16 bits, and the mask below drops them.
            crc_result = ~crc_result;    /* ones complement result */
            return (ushort)(crc_result & 0xFFFF);     /* return low word */
            }

        /// <summary>
        /// Verstion of Crc Method expectes a char array
        /// </summary>
        /// <param name="p">char array</param>
        /// <param name="count">count of char array</param>
        /// <returns>crc</returns>
        private static uint crcX25(char[] p, int count)
            {
            // Same CRC as garvidexCrc, but each step xors a whole 16-bit char. For chars up to
            // 0xFF the result equals garvidexCrc over those values. A higher char's upper byte
            // also enters the register. count must not exceed p.Length.
            uint i;                  /* byte counter */
            uint k = 0;           /* data length */
            uint crc_result;           /* calculated result */

            crc_result = 0xFFFF;       /* init to all ones */

            while ((count = count - 1) >= 0)
                {
                i = p[k];
                k++;
                // No cast is needed: a char has only 16 bits and the shifts only move right, so
                // the register never grows past 16 bits.
                crc_result ^= i;   /* add byte to crc */
                i = 0;
                for (; i < 8; i++)         /* shift thru 8 bits */
                    if ((crc_result & 1) != 0)     /* if the low bit is 1 */
                        {
                        crc_result = crc_result >> 1;   /* shift right */
                        crc_result = crc_result ^ 33800;    /* xor with crc seed 0x8408 */
                        }
                    else
                        {
                        crc_result = crc_result >> 1;   /* else low bit is zero */
                        }
                }

            crc_result = ~crc_result;    /* ones complement result */
            return (crc_result & 0xFFFF);     /* return low word */
            }

        /// <summary>
        /// Crypt a given String and add a Crc at End.
        /// var crypted = IdentUtils.CryptString("Hallo°^-%!
        /// end");
        /// Console.WriteLine(crypted.ToString());
        /// var result = IdentUtils.DecryptString(CryptedString);
        /// </summary>
        /// <param name="plainText">a string array (characters in range 32.....126)</param>
        /// <returns>a crypted string with crc at end all values for every character is now a 4 char hex</returns>
        static public string CryptString(string plainText)
            {
            if (plainText is null) return null;

            // create encrypted value for every character
            char[] crypted = new char[plainText.Length];

            // calculate CRC
            var sCrc = "";

            // retrun crypted text
            string retText;

            // Null gives null. An empty text encodes to just "\n".
            if (plainText.Length > 0)
                {
                char[] text = plainText.ToCharArray();
                // The CRC is taken over the plain text, so DecryptString can check it after
                // undoing the transform.
                var result = crcX25(text, plainText.Length);
                sCrc = result.ToString("X4");

                var len = plainText.Length;
                var c = '\x0000';
                for (var i = 0; i < len; ++i)
                    {
                    c = text[i];
                    // '\n' and '\r' pass through unchanged, and DecryptString keeps them the same
                    // way.
                    if ((c == '\n') || (c == '\r'))
                        {
                        crypted[i] = c;
                        }
                    else
                        {
                        uint value = (uint)c;
                        // This equals value ^ 0xAAAA: odd bits are flipped and even bits kept.
                        // Applying it twice restores the char, so DecryptString uses the same
                        // formula. 'A' (0x41) becomes 0xAAEB.
                        value = ((value ^ 0xFFFF) & 0xAAAA) + (value & 0x5555);
                        crypted[i] = (char)value;
                        }
                    }

                retText = new string(crypted);
                // The CRC is appended as four hex digit chars, not as a number.
                retText += sCrc;
                }
            else
                {
                retText = "";
                }


            var sb = new StringBuilder();
            // For example, "A" with a CRC of 0x1234 yields "AAEB" + "31323334", because the digits
            // '1'..'4' are the chars 0x31..0x34.
            for (var i = 0; i < retText.Length; ++i)
                {
                // every text character takes four hex digits (a kept '\n' or '\r' too), each crc digit two
                sb.Append(((int)retText[i]).ToString(i < plainText.Length ? "X4" : "X2"));
                }

            // This newline makes the length 4·n + 9, and DecryptString's division by 4 drops it.
            sb.Append('\n');

            return sb.ToString();
            }

        /// <summary>
        /// Decrypt a given Hex String
        /// </summary>
        /// <param name="CryptedHexText">string of 4 character's HEX coded values plus two 4 chars hex as crc if crc fails \0 is the return char</param>
        /// <returns>the decrypted string</returns>
        static public string DecryptString(string CryptedHexText)
            {
            if (CryptedHexText is null) return null;
            // 4·n + 9 chars give n + 2 groups, and the last two groups hold the CRC digits.
            var len = CryptedHexText.Length / 4;
            // Fewer than three groups leave no text. The empty-text encoding "\n" ends here as "".
            if (len <= 2) return "";
            int i;
            // for every 4 chars add single char
            char[] HexBytes = new char[len];

            string plainText;

            // extreact 4 character's hex values
            for (i = 0; i < len; ++i)
                {
                // A group that is not hex becomes '\0'. It then decodes to 0xAAAA and normally
                // fails the CRC.
                if (Int32.TryParse(CryptedHexText.Substring(i * 4, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var aWert))
                    HexBytes[i] = (char)aWert;
                else
                    HexBytes[i] = '\0';
                }

            // now decode every byte
            var decodedLen = len - 2;


            // get CRC
            var sCrc = "";
            for (i = 0; i < 2; ++i)
                {
                // Each CRC group holds two ASCII hex digits, so 0x3132 splits into '1' and '2'.
                sCrc += ((char)(HexBytes[decodedLen + i] >> 8)).ToString();
                sCrc += ((char)(HexBytes[decodedLen + i] & 0xFF)).ToString();
                }

            // Werte entschlüsseln
            char[] decodedText = new char[decodedLen];
            if (decodedLen > 0)
                {
                var iCRC = 0u;
                // Unparsable CRC digits count as 0.
                if (!UInt32.TryParse(sCrc, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out iCRC)) iCRC = 0;

                char c;

                for (i = 0; i < decodedLen; ++i)
                    {
                    c = HexBytes[i];
                    if ((c == '\n') || (c == '\r'))
                        {
                        decodedText[i] = c;
                        }
                    else
                        {
                        var value = (int)c;
                        value = ((value ^ 0xFFFF) & 0xAAAA) + (value & 0x5555);
                        decodedText[i] = (char)value;
                        }
                    }

                // Crc berechnen zur Ueberpruefung
                var cCRC = crcX25(decodedText, decodedLen);
                // A mismatch only overwrites index 0 with '\0'. The rest of the text and its
                // length stay, so a failed check shows only in the first char.
                if (iCRC != cCRC)
                    {
                    decodedText[0] = '\0'; // NUll.... 
                    }
                }
            else
                {
                decodedText[0] = '\0';
                }

            plainText = new string(decodedText);

            return plainText;
            }

        /// <summary>
        /// Crypt a string using Aes algorithmus and create a crc signum string with 4 chars
        /// </summary>
        /// <param name="plainText">the input plain text</param>
        /// <param name="keyWord">the keyWord</param>
        /// <returns>a string with an hex coded crypted AES string (2 digits for every char)</returns>
        static public string CryptStringAes(string plainText, string keyWord)
            {
            // Null gives null and empty gives "".
            if (plainText is null) return null;

            byte[] Key = null;
            byte[] IV = null;
            // If InitKey fails, the result is in CryptString's format: 4 digits per char and a
            // trailing newline. DecryptStringAes falls back the same way when InitKey fails for
            // its key.
            if (!AesExtension.InitKey(keyWord, ref Key, ref IV)) return CryptString(plainText); // use normal method

            var len = plainText.Length;

            string retText;
            StringBuilder sbEncHexText = new StringBuilder();

            if (plainText.Length > 0)
                {
                // calculate CRC
                var plainTextChars = plainText.ToCharArray();
                // The CRC covers the plain text, not the cipher bytes, so decrypting checks that
                // the recovered text is the original.
                var crc = crcX25(plainTextChars, len);

                // encrypt it...
                var encBytes = AesExtension.TextToBytes(plainText, ref Key, ref IV);

                foreach (var b in encBytes)
                    sbEncHexText.Append(((int)b).ToString("X2"));

                // Unlike CryptString, the CRC is plain 4 hex digits with no newline after it, so n
                // cipher bytes give 2·n + 4 chars.
                sbEncHexText.Append(crc.ToString("X4"));
                retText = sbEncHexText.ToString();
                }
            else
                {
                retText = "";
                }

            // retrun encrypted text
            return retText;
            }

        /// <summary>
        /// Decrypt a hex coded AES string and check its crc signum
        /// </summary>
        /// <param name="CryptedHexText">the hex coded crypted text with crc at end</param>
        /// <param name="keyWord">the keyWord</param>
        /// <returns>the decrypted text or "" if the crc check fails</returns>
        static public string DecryptStringAes(string CryptedHexText, string keyWord)
            {
            if (CryptedHexText is null) return null;

            byte[] Key = null;
            byte[] IV = null;
            if (!AesExtension.InitKey(keyWord, ref Key, ref IV)) return DecryptString(CryptedHexText); // use normal method

            // An empty result, a failed CRC, too short input and an exception all return "", so
            // they can't be told apart.
            string plainText = "";

            try
                {
                // The 4 CRC digits count as two "bytes" here, so many is the number of cipher
                // bytes. For example, 36 chars give len 18 and many 16.
                var len = CryptedHexText.Length / 2;
                var encData = new byte[len];
                var many = len - 2;

                // extreact 2 character's hex byte values
                for (var i = 0; i < many; ++i)
                    {
                    if (byte.TryParse(CryptedHexText.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var aWert))
                        encData[i] = aWert;
                    else
                        encData[i] = 0;
                    }

                if (many > 0)
                    {
                    // get CRC
                    uint iCRC = 0;
                    // These are the last four digits when the length is even.
                    var sCrc = CryptedHexText.Substring(many * 2, 4);
                    if (!UInt32.TryParse(sCrc, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out iCRC))
                        iCRC = 0;

                    // Only the first many bytes are passed; the last two entries of encData stay
                    // zero and unused.
                    plainText = AesExtension.BytesToText(encData, 0, many, ref Key, ref IV);

                    /* Quick'n'dirty check if AES works correctly*/
                    var decryptedChars = plainText.ToCharArray();
                    var dCRC = crcX25(decryptedChars, plainText.Length);

                    if (iCRC != dCRC)
                        plainText = ""; // invalid return "" -> indicates error
                    }
                }
            catch (Exception ex)
                {
                // Any exception from parsing or BytesToText is traced and reported as "".
                Trace.WriteLine(ex.Message);
                plainText = "";
                }

            return plainText;
            }


        /// <summary>
        /// Crypt a string using Aes algorithmus and append a crc signum of 2 bytes
        /// </summary>
        /// <param name="plainText">the input plain text</param>
        /// <param name="keyWord">the keyWord</param>
        /// <returns>the crypted AES bytes with crc at end</returns>
        static public byte[] CryptStringAesToBytes(string plainText, string keyWord)
            {
            if (plainText is null) return null;

            byte[] Key = null;
            byte[] IV = null;
            // Unlike CryptStringAes there is no fallback: a failed InitKey returns null. An empty
            // text also returns null, since encBytes is never set.
            if (!AesExtension.InitKey(keyWord, ref Key, ref IV)) return null;

            var len = plainText.Length;

            // calculate CRC
            uint crc = 0;
            byte[] encBytes = null;
            if (plainText.Length > 0)
                {
                var plainTextChars = plainText.ToCharArray();
                crc = crcX25(plainTextChars, len);

                // encrypt it...
                encBytes = AesExtension.TextToBytes(plainText, ref Key, ref IV);

                byte[] encBytesCrc = new byte[encBytes.Length + 2];                

                encBytes.CopyTo(encBytesCrc, 0);
                // The CRC is stored big-endian in the last two bytes, so 0x906E becomes 0x90,
                // 0x6E.
                encBytesCrc[encBytes.Length] = (byte)((crc & 0xFF00) >> 8);
                encBytesCrc[encBytes.Length+1] = (byte)(crc & 0xFF);
                encBytes = encBytesCrc;
                }

            // retrun encrypted text as bytes
            return encBytes;
            }


        /// <summary>
        /// Decrypt AES bytes and check the crc signum of 2 bytes at end
        /// </summary>
        /// <param name="CryptedDataArray">the crypted bytes with crc at end</param>
        /// <param name="keyWord">the keyWord</param>
        /// <returns>the decrypted text or "" if the crc check fails</returns>
        static public string DecryptStringAesFromBytes(byte[] CryptedDataArray, string keyWord)
            {
            // Null and empty input give null. A failed InitKey gives "", and fewer than three
            // bytes give "".
            if (CryptedDataArray is null) return null;
            if (CryptedDataArray.Length == 0) return null;

            byte[] Key = null;
            byte[] IV = null;
            if (!AesExtension.InitKey(keyWord, ref Key, ref IV)) return "";

            string plainText = "";

            // Unlike DecryptStringAes, exceptions from BytesToText are not caught here.
            var many = CryptedDataArray.Length-2;
            if (many > 0)
                {
                // The CRC is read big-endian, matching CryptStringAesToBytes.
                var iCrc = (CryptedDataArray[many]<<8) + CryptedDataArray[many+1];

                // decrypt...
                plainText = AesExtension.BytesToText(CryptedDataArray, 0, many, ref Key, ref IV);

                /* Quick'n'dirty check if AES works correctly*/
                var decryptedChars = plainText.ToCharArray();
                var dCRC = crcX25(decryptedChars, plainText.Length);

                if (iCrc != (int)dCRC)
                    plainText = ""; // invalid return "" -> indicates error
                }

            return plainText;
            }



        /// <summary>
        /// Computes the SHA256 value with token prefix or no token
        /// </summary>
        /// <param name="password">the password as string</param>
        /// <param name="token">the token as byte array</param>
        /// <returns>a sha256 byte array</returns>
        public static byte[] GetSha256PasswordHash(string password, byte[] token)
            {
            // The hash input is the token bytes first, then the UTF-8 password. With a token, a
            // null or empty password hashes the token alone.
            if(token != null)
                {
                // mit token....
                var pw = string.IsNullOrEmpty(password) ? new byte[0] : Encoding.UTF8.GetBytes(password);
                // concat
                var combined = new byte[pw.Length + token.Length];
                token.CopyTo(combined, 0);
                pw.CopyTo(combined, token.Length);

                var mng = new SHA256Managed();
                return mng.ComputeHash(combined);
                }
            else
                {
                if (!string.IsNullOrEmpty(password))
                    {
                    // ohne token....
                    var pw = Encoding.UTF8.GetBytes(password);
                    var combined = new byte[pw.Length];
                    pw.CopyTo(combined, 0);

                    var mng = new SHA256Managed();
                    return mng.ComputeHash(combined);
                    }
                }

            // A null token with a null or empty password returns an empty array, not a hash.
            return new byte[0] { };
            }

        /// <summary>
        /// Check if a given sha256 byte array is equal to current user password
        /// </summary>
        /// <param name="Hash">the sha256 as byte array</param>
        /// <param name="password">the current password</param>
        /// <param name="token">the currnt token</param>
        /// <returns>true if prameter hash is valid sha256 hash of curren sha256</returns>
        public static bool CheckSha256PasswordHash(byte[] Hash, string password, byte[] token)
            {
            var pw = string.IsNullOrEmpty(password) ? new byte[0] : Encoding.UTF8.GetBytes(password);
            // The byte order matches GetSha256PasswordHash. With a null token and an empty
            // password, zero bytes are hashed here.
            var combined = new byte[pw.Length + (token != null ? token.Length : 0)];
            if (token != null)
                {
                token.CopyTo(combined, 0);
                pw.CopyTo(combined, token.Length);
                }
            else
                {
                pw.CopyTo(combined, 0);
                }

            var mng = new SHA256Managed();
            var hash = mng.ComputeHash(combined);

            // A null Hash gives false, and arrays of different length are unequal.
            return Hash != null && Hash.SequenceEqual(hash);            
            }


        /// <summary>
        /// Compute SHA256 value
        /// </summary>
        /// <param name="password">password to hash</param>
        /// <param name="token">the token</param>
        /// <returns>the sha256 of token and password as lower case hex string</returns>
        public static string GetSha256PasswordHash(string password, string token)
            {
            // A null token or password concatenates as empty. When token's UTF-8 bytes equal the
            // byte[] token, this hashes the same input as the byte[] overload, returned as 64
            // lower-case hex digits.
            var concat = token+ password;                
            var pw = System.Text.Encoding.UTF8.GetBytes(concat);              

            var mng = new System.Security.Cryptography.SHA256Managed();
            var hash =  mng.ComputeHash(pw);

            var sb = new System.Text.StringBuilder();
            foreach (var h in hash)
                sb.Append(h.ToString("x2"));

            return sb.ToString();
            }
        }

    /// <summary>
    /// Ties CryptHelper's AES string methods to one key.
    /// </summary>
    public class AesCryptoBox : IAesCryptoBox
        {
        public string Key { get; set; }

        public AesCryptoBox(string key = null)
            {
            // Only null selects the built-in default. Key can be changed later, and texts made
            // under the old key then need the old key to decrypt.
            if (key == null)
                Key = "<DEFAULT_AES_KEY>";
            else
                Key = key;
            }

        public string CryptString(string plainText)
            {
            return CryptHelper.CryptStringAes(plainText, Key);
            }

        public string DecryptString(string CryptedHexText)
            {
            return CryptHelper.DecryptStringAes(CryptedHexText, Key);
            }
        }

    public interface IAesCryptoBox
        {
        string CryptString(string plainText);
        string DecryptString(string CryptedHexText);
        }
    }

/*
 * Turns strings into reversible text: UTF-8 bytes are encrypted with RijndaelManaged using the
 * static key and vector, and each cipher byte is written as three decimal digits. Decrypt runs the
 * same steps backwards, so text from Encrypt decrypts only with the same key and vector.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Thread.Mobile.Core.Encryption
{
    public class Aes
    {
        // Placeholder: supply the real 32-byte key.
        private static readonly byte[] _key = new byte[32];

        // Placeholder: supply the real 16-byte vector.
        private static readonly byte[] _vector = new byte[16];

        public static string Encrypt(string text)
        {
            return ByteArrayToString(EncryptToByteArray(text));
        }

        private static byte[] EncryptToByteArray(string text)
        {
            var unencryptedBytes = new UTF8Encoding().GetBytes(text);
            using var memoryStream = new MemoryStream();
            // RijndaelManaged defaults to CBC with PKCS7 padding, so the output is a multiple of
            // 16 bytes; 5 input bytes become 16.
            using var csEncryption = new CryptoStream(memoryStream, new RijndaelManaged().CreateEncryptor(_key, _vector),
                CryptoStreamMode.Write);
            csEncryption.Write(unencryptedBytes, 0, unencryptedBytes.Length);
            // Writes the final padded block. Without it, the stream would be read before the last
            // block exists.
            csEncryption.FlushFinalBlock();
            // Rewinds so Read copies from the start; Length is the full cipher size.
            memoryStream.Position = 0;
            var returnValue = new byte[memoryStream.Length];
            memoryStream.Read(returnValue, 0, returnValue.Length);
            return returnValue;
        }


        public static string Decrypt(string encryptedText)
        {
            return DecryptFromByteArray(StringToByteArray(encryptedText));
        }

        private static string DecryptFromByteArray(byte[] encryptedValue)
        {
            using var memoryStream = new MemoryStream();
            using var csDecryption = new CryptoStream(memoryStream, new RijndaelManaged().CreateDecryptor(_key, _vector),
                CryptoStreamMode.Write);
            csDecryption.Write(encryptedValue, 0, encryptedValue.Length);
            // Removes the padding. A wrong key or vector, or altered input, usually throws
            // CryptographicException here.
            csDecryption.FlushFinalBlock();
            memoryStream.Position = 0;
            var decryptedBytes = new byte[memoryStream.Length];
            memoryStream.Read(decryptedBytes, 0, decryptedBytes.Length);
            return new UTF8Encoding().GetString(decryptedBytes);
        }

        private static string ByteArrayToString(byte[] bytes)
        {
            var builder = new StringBuilder();

            // Pads every byte to three digits so decoding can split on a fixed width: 7 becomes
            // "007", 42 becomes "042" and 200 stays "200".
            foreach (var t in bytes)
                if (t < 10)
                    builder.Append("00" + t.ToString());
                else if (t < 100)
                    builder.Append("0" + t.ToString());
                else
                    builder.Append(t.ToString());

            return builder.ToString();
        }

        private static byte[] StringToByteArray(string text)
        {
            // Empty input returns null rather than an empty array.
            if (text.Length <= 0) return null;

            // Each byte takes three characters, so "007042200" gives the 3 bytes {7, 42, 200}. A
            // length not divisible by three makes the last Substring throw.
            var byteArray = new byte[text.Length / 3];
            var offset = 0;
            var count = 0;

            do
            {
                byteArray[count++] = byte.Parse(text.Substring(offset, 3));
                offset += 3;
            } while (offset < text.Length);

            return byteArray;
        }
    }
}

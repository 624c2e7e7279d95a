/*
 * Turns a flagged byte stream back into its payload bytes. The first byte is a flag set: bit 1
 * means the rest is DES-encrypted, with an 8-byte key and an 8-byte IV stored ahead of the
 * ciphertext, and bit 2 means the result is deflate-compressed. Decryption runs before
 * decompression, so a payload with both bits set must have been compressed first and then
 * encrypted.
 */
using System;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using System.IO.Compression;

namespace Holders
{
    internal sealed class PayloadDecoder
    {
        internal static byte[] DecodePayload(Stream stream)
        {
            // Flag byte: 3 runs both steps, 1 only decryption, 2 only decompression, and 0 returns
            // the remaining bytes unchanged.
            byte species = (byte)(stream.ReadByte());
            // Sized from the whole stream length minus the flag byte, so the stream is expected to
            // start at position 0.
            byte[] result = new byte[stream.Length - 1];
            stream.Read(result, 0, (int)result.Length);

            // is encatyped?

            if ((species & 1) != 0)
            {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] key = new byte[8];
                Array.Copy(result, 0, key, 0, 8);
                des.Key = key;
                byte[] iv = new byte[8];
                Array.Copy(result, 8, iv, 0, 8);

                // If all eight IV bytes are zero, the key bytes are used as the IV as well.
                bool ivIsEmpty = true;

                foreach (byte value in iv)
                {
                    if (value != 0)
                    {
                        ivIsEmpty = false;
                        break;
                    }
                }
            

                if (ivIsEmpty)
                {
                    iv = des.Key;
                }
                // Decryption starts after the 16 header bytes; with the provider's default CBC
                // mode and PKCS7 padding, TransformFinalBlock also strips the padding.
                des.IV = iv;
                //final result
                result = des.CreateDecryptor().TransformFinalBlock(result, 16, result.Length - 16);
            }
            //is compressed?
            if ( (species & 2) != 0)
            {
                // If decompression throws, the exception is swallowed and result keeps the bytes
                // from before this step.
                try
                {
                    MemoryStream input = new MemoryStream(result);
                    DeflateStream deflate = new DeflateStream(input, CompressionMode.Decompress);
                    // The output buffer starts at twice the compressed size and grows as needed.
                    MemoryStream output = new MemoryStream((int)(input.Length * 2));

                    // Reads 1000-byte chunks until Read returns 0 at the end of the deflate data.
                    int bufferSize = 1000;
                    byte[] buffer = new byte[bufferSize];
                    while (true)
                    {

                        int read = deflate.Read(buffer, 0, bufferSize);
                        if (read > 0)
                        {
                            output.Write(buffer, 0, read);

                        }
                        if (read <= 0)
                        {
                            break;
                        }
                    }
                    result = output.ToArray();

                }
                catch (Exception)
                {

                }
            }

            return result;
        }
    }
}

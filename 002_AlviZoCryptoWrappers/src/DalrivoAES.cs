/*
 * Encrypts and decrypts a framed message with AES in CFB mode and no padding. The frame is 16
 * random bytes, the plaintext length as 4 bytes, the plaintext, then random bytes up to a multiple
 * of 16. Encrypt builds and encrypts this frame, and Decrypt recovers the plaintext from the
 * length field. Both return an Error code for bad input and set the out list to an empty list
 * before any check.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace AlviZo.CryptoWrappers
{
    public class DalrivoAES
    {
        /// <summary>
        /// NONE means success, and each other value names the check that failed; INVALID_INPUT_DATA
        /// also covers a decrypted frame whose length field does not fit.
        /// </summary>
        public enum Error
        {
            NONE,
            INVALID_INPUT_DATA,
            INVALID_AES_KEY,
            INVALID_AES_IV
        }

        public static Error Encrypt(
            out List<byte> Encrypted,
            List<byte> Plaintext,
            byte[] AESKey,
            byte[] AESIv
            )
        {
            Encrypted = new List<byte>();

            if (Plaintext == null || Plaintext.Count <= 0)
                return Error.INVALID_INPUT_DATA;
            // A 32-byte key selects AES-256, and the IV must match the 16-byte block size.
            if (AESKey == null || AESKey.Length != 32)
                return Error.INVALID_AES_KEY;
            if (AESIv == null || AESIv.Length != 16)
                return Error.INVALID_AES_IV;

            const int BYTES_IN_RANDOM_PAD_START = 16;
            byte[] RandomPadStart = new byte[BYTES_IN_RANDOM_PAD_START];

            // For 10 plaintext bytes, (10+4)%16 is 14, so 2 pad bytes give a 32-byte frame; for 12
            // bytes the remainder is 0, so a full 16 bytes is added rather than none.
            int LenToNextMul16 = 16 - ((Plaintext.Count + 4) % 16);
            byte[] RandomPadEnd = new byte[LenToNextMul16];

            UInt32 uPlaintextLen = (UInt32)Plaintext.Count;

            using (RNGCryptoServiceProvider RngCsp = new RNGCryptoServiceProvider())
            {
                RngCsp.GetBytes(RandomPadStart);
                RngCsp.GetBytes(RandomPadEnd);
            }

            List<byte> ToEncrypt = new List<byte>();

            ToEncrypt.AddRange(RandomPadStart);
            // BitConverter writes the length in the machine's byte order, and Decrypt reads it
            // back as little-endian.
            ToEncrypt.AddRange(System.BitConverter.GetBytes(uPlaintextLen));
            ToEncrypt.AddRange(Plaintext);
            ToEncrypt.AddRange(RandomPadEnd);
            
            using (RijndaelManaged AesCtx = new RijndaelManaged())
            {

                AesCtx.Key = AESKey;
                AesCtx.IV = AESIv;
                AesCtx.Mode = CipherMode.CFB;
                // No padding is needed because the frame is already whole 16-byte blocks, so the
                // ciphertext is as long as the frame.
                AesCtx.Padding = PaddingMode.None;

                using (ICryptoTransform Encryptor = AesCtx.CreateEncryptor(AesCtx.Key, AesCtx.IV))
                {
                    using (MemoryStream MemStrm = new MemoryStream())
                    {
                        using (CryptoStream CrypStrm = new CryptoStream(MemStrm, Encryptor, CryptoStreamMode.Write))
                        {
                            CrypStrm.Write(ToEncrypt.ToArray(), 0, ToEncrypt.Count);
                            Encrypted.AddRange(MemStrm.ToArray());
                        }
                    }
                }
            }

            return Error.NONE;
        }

        public static Error Decrypt(
            out List<byte> Plaintext,
            List<byte> Encrypted,
            byte[] AESKey,
            byte[] AESIv
            )
        {
            Plaintext = new List<byte>();

            if (Encrypted == null || Encrypted.Count <= 0)
                return Error.INVALID_INPUT_DATA;
            if (AESKey == null || AESKey.Length != 32)
                return Error.INVALID_AES_KEY;
            if (AESIv == null || AESIv.Length != 16)
                return Error.INVALID_AES_IV;

            // With this mode and no padding, plaintext length equals ciphertext length, so the
            // buffer is sized to the input.
            byte[] Decrypted = new byte[Encrypted.Count];
            
            using (RijndaelManaged AesCtx = new RijndaelManaged())
            {
                AesCtx.Key = AESKey;
                AesCtx.IV = AESIv;
                AesCtx.Mode = CipherMode.CFB;
                AesCtx.Padding = System.Security.Cryptography.PaddingMode.None;
                
                using (ICryptoTransform Decryptor = AesCtx.CreateDecryptor(AesCtx.Key, AesCtx.IV))
                using (MemoryStream MemStrm = new MemoryStream(Encrypted.ToArray()))
                {
                    using (CryptoStream CrypStrm = new CryptoStream(MemStrm, Decryptor, CryptoStreamMode.Read))
                    {
                        // A read may return fewer bytes than asked for, so it is repeated until the buffer is full.
                        int TotalRead = 0, BytesRead;
                        while (TotalRead < Decrypted.Length && (BytesRead = CrypStrm.Read(Decrypted, TotalRead, Decrypted.Length - TotalRead)) > 0)
                            TotalRead += BytesRead;
                    }
                }
            }
            // Fewer than 20 bytes cannot hold the 16-byte random start and the 4-byte length.
            if (Decrypted.Length < 20)
                return Error.INVALID_INPUT_DATA;

            // Bytes 16 to 19 are read as a little-endian 32-bit value; if byte 19 is 128 or more,
            // the sum is negative.
            int PtLength = Decrypted[16] + (Decrypted[17] << 8) + (Decrypted[18] << 16) + (Decrypted[19] << 24);

            // Only PtLength bytes from offset 20 are copied, which drops the trailing random pad.
            if (PtLength < 0 || PtLength > Decrypted.Length - 20)
                return Error.INVALID_INPUT_DATA;

            foreach(int i in Enumerable.Range(0, PtLength))
            {
                Plaintext.Add(Decrypted[20 + i]);
            }

            return Error.NONE;
        }
    }
}

/*
 * Tests DalrivoAES and the SHA1 helper in General through their public calls. They cover a round
 * trip with a fixed key and IV, the error returned for each kind of bad argument, and the salted
 * rehash done by SHA1HashString. The only thing the tests share is the two read-only arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using AlviZo.CryptoWrappers;
using Xunit;

namespace SoftwareManager.Tests
{
    public class CryptoWrappersTests
    {
        /// <summary>
        /// Key bytes 1 to 32 and IV bytes 100 to 115 are fixed, non-zero values of the accepted
        /// sizes, so every run encrypts with the same inputs.
        /// </summary>
        private static readonly byte[] Key = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
        private static readonly byte[] Iv = Enumerable.Range(100, 16).Select(i => (byte)i).ToArray();

        [Fact]
        public void DalrivoAESGivesBackThePlaintext()
        {
            List<byte> plaintext = Encoding.UTF8.GetBytes("licence data").ToList();

            Assert.Equal(DalrivoAES.Error.NONE, DalrivoAES.Encrypt(out List<byte> encrypted, plaintext, Key, Iv));
            // 16 random bytes, a 4-byte length, 12 bytes of text and 16 of padding.
            Assert.Equal(48, encrypted.Count);
            // The same plaintext, key and IV are encrypted a second time, and the two outputs must
            // differ. This shows the output is not fixed by the inputs alone.
            Assert.Equal(DalrivoAES.Error.NONE, DalrivoAES.Encrypt(out List<byte> again, plaintext, Key, Iv));
            Assert.NotEqual(encrypted, again);

            Assert.Equal(DalrivoAES.Error.NONE, DalrivoAES.Decrypt(out List<byte> decrypted, encrypted, Key, Iv));
            Assert.Equal(plaintext, decrypted);
        }

        [Fact]
        public void DalrivoAESReportsEachInvalidInput()
        {
            // Thirty-two zero bytes are long enough that the expected errors below name the key or
            // IV. Each call breaks exactly one argument: empty or null data, a null or 16-byte
            // key, or a 32-byte or 15-byte IV.
            List<byte> data = new List<byte>(new byte[32]);

            Assert.Equal(DalrivoAES.Error.INVALID_INPUT_DATA, DalrivoAES.Encrypt(out _, new List<byte>(), Key, Iv));
            Assert.Equal(DalrivoAES.Error.INVALID_AES_KEY, DalrivoAES.Encrypt(out _, data, new byte[16], Iv));
            Assert.Equal(DalrivoAES.Error.INVALID_AES_IV, DalrivoAES.Encrypt(out _, data, Key, new byte[32]));

            Assert.Equal(DalrivoAES.Error.INVALID_INPUT_DATA, DalrivoAES.Decrypt(out _, null, Key, Iv));
            Assert.Equal(DalrivoAES.Error.INVALID_AES_KEY, DalrivoAES.Decrypt(out _, data, null, Iv));
            Assert.Equal(DalrivoAES.Error.INVALID_AES_IV, DalrivoAES.Decrypt(out _, data, Key, new byte[15]));
            // Too short to hold the random block and the length.
            Assert.Equal(DalrivoAES.Error.INVALID_INPUT_DATA, DalrivoAES.Decrypt(out List<byte> none, new List<byte>(new byte[16]), Key, Iv));
            // Assert.Empty throws on null, so even after a failed Decrypt the out list must be an
            // empty list and not null. Callers can read its Count without a check.
            Assert.Empty(none);
        }

        [Fact]
        public void SHA1HashStringHashesAndRehashesWithTheSalt()
        {
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", General.SHA1HashString(Encoding.ASCII.GetBytes("abc")));

            byte[] salt = Encoding.ASCII.GetBytes("salt");
            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] once = sha1.ComputeHash(Encoding.ASCII.GetBytes("abcsalt"));
                // The second round hashes the raw 20-byte first digest with the salt appended
                // again. For 2 rounds the expected value is therefore SHA1(SHA1("abc" + salt) +
                // salt), written as uppercase hex without dashes.
                byte[] twice = sha1.ComputeHash(once.Concat(salt).ToArray());
                Assert.Equal(BitConverter.ToString(twice).Replace("-", ""), General.SHA1HashString(Encoding.ASCII.GetBytes("abc"), salt, 2));
            }
        }
    }
}

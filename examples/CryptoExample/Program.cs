/*
 * Encrypts the text, decrypts it back and prints the result. The key and IV are drawn from the
 * random generator on each run and never stored, so a printed ciphertext can't be decrypted by a
 * later run. Main returns 1 when either call reports an error and 0 after both succeed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using AlviZo.CryptoWrappers;

namespace CryptoExample
{
    /// <summary>
    /// Encrypts the text given on the command line with DalrivoAES, decrypts it again and prints
    /// the SHA1 of the text.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // With no arguments the text is empty, and the tests show Encrypt rejecting an empty
            // list with INVALID_INPUT_DATA, so Main then prints that error and returns 1.
            string text = string.Join(" ", args);

            // The tests accept these sizes: a 16-byte key or a 32-byte IV is rejected.
            byte[] key = new byte[32];
            byte[] iv = new byte[16];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(key);
                rng.GetBytes(iv);
            }

            List<byte> plaintext = Encoding.UTF8.GetBytes(text).ToList();
            DalrivoAES.Error error = DalrivoAES.Encrypt(out List<byte> encrypted, plaintext, key, iv);
            if (error != DalrivoAES.Error.NONE)
            {
                Console.WriteLine("Encrypt: " + error);
                return 1;
            }
            Console.WriteLine("Ciphertext: " + encrypted.Count + " bytes " + General.HexCodeArray(encrypted.ToArray()));

            error = DalrivoAES.Decrypt(out List<byte> decrypted, encrypted, key, iv);
            if (error != DalrivoAES.Error.NONE)
            {
                Console.WriteLine("Decrypt: " + error);
                return 1;
            }
            Console.WriteLine("Decrypted: " + Encoding.UTF8.GetString(decrypted.ToArray()));
            Console.WriteLine("SHA1: " + General.SHA1HashString(plaintext.ToArray()));
            return 0;
        }
    }
}

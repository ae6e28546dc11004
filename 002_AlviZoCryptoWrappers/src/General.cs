/*
 * Hashes bytes with SHA-1, optionally salted and repeated, and returns the digest as uppercase hex
 * text.
 */
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace AlviZo.CryptoWrappers
{
    public static class General
    {
        public static string SHA1HashString(byte[] InString, byte[] SaltString = null, int SaltCycles = 1)
        {
            using (SHA1CryptoServiceProvider sha1csp = new SHA1CryptoServiceProvider())
            {
                byte[] bInString = InString.ToArray();

                int i = 0;
                // The do-while runs at least once, so a SaltCycles of 0 or less still hashes once;
                // SaltCycles 2 gives SHA1(SHA1(input+salt)+salt).
                do
                {
                    if (SaltString != null)
                    {
                        bInString = bInString.Concat(SaltString).ToArray();
                    }
                    bInString = sha1csp.ComputeHash(bInString);
                    i++;
                } while (i < SaltCycles);

                return HexCodeArray(bInString);
            }
        }

        public static string HexCodeArray(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            // X2 writes two uppercase digits per byte, so 0x0A becomes "0A" and a 20-byte SHA-1
            // digest becomes 40 characters.
            foreach (byte b in ba)
                hex.AppendFormat("{0:X2}", b);

            return hex.ToString();
        }
    }
}

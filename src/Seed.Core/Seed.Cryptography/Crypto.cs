/*
 * Static entry points over HashGenerator: MD5 hex hashes, hashes with a trailing "00", a hash of
 * two interleaved keys, and reversible encoding through the scheme chosen by hashId. Decode only
 * reverses Encode when both use the same hashId.
 */
using System.Globalization;

namespace VallaLio.Seed.Cryptography
{
    public static class Crypto
    {
        public static string ComputeHash(string text)
        {
            return HashGenerator.ComputeHash(text);
        }

        public static string GetHash(string text)
        {
            return HashGenerator.ComputeHash(text) + "00";
        }

        /// <summary>
        /// Pads the shorter key with 'x' to the same length, then interleaves them, putting the
        /// second key's character first at every index divisible by 3. For "ab" and "cde", "abx"
        /// and "cde" give "ca", "bd" and "xe", so "cabdxe" is hashed. A null key throws on Length.
        /// </summary>
        public static string GetHash(string firstKey, string secondKey)
        {
            var text = string.Empty;

            var delta = secondKey.Length - firstKey.Length;
            if (delta > 0)
                firstKey += new string('x', delta);
            if (delta < 0)
                secondKey += new string('x', delta * -1);

            for (var i = 0; i < secondKey.Length; i++)
            {
                if (i % 3 == 0)
                    text += secondKey[i].ToString(CultureInfo.InvariantCulture) +
                            firstKey[i].ToString(CultureInfo.InvariantCulture);
                else
                    text += firstKey[i].ToString(CultureInfo.InvariantCulture) +
                            secondKey[i].ToString(CultureInfo.InvariantCulture);
            }

            return HashGenerator.ComputeHash(text) + "00";
        }

        public static string Encode(string text, string secret, int hashId)
        {
            return GetHashGenerator(hashId).Encode(text, secret);
        }

        public static string Decode(string encoded, string secret, int hashId)
        {
            return GetHashGenerator(hashId).Decode(encoded, secret);
        }

        private static HashGenerator GetHashGenerator(int hashId)
        {
            return HashGenerator.GetHashGenerator(hashId);
        }
    }
}

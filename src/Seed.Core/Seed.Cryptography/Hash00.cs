/*
 * Scrambles text reversibly with a random 16-hex-digit mask drawn per call. Each character, after
 * the secret's MD5 hex is appended when a secret is given, is added to a mask character and
 * written as 3 or 6 hex digits. The output also carries the 4-digit hex length split around the
 * body, the mask, and the tag "00", so Decode rebuilds everything from the string alone.
 */
using System;
using System.Text;
using System.Globalization;

namespace VallaLio.Seed.Cryptography
{
    internal class Hash00 : HashGenerator
    {
        private static readonly Random Random = new Random((int)DateTime.Now.Ticks);

        public Hash00()
        {
            Id = 0;
        }

        internal override string Encode(string text, string secret)
        {
            if (text == null)
                return null;

            text = string.IsNullOrEmpty(secret) ? text : (text + ComputeHash(secret));
            var textLength = text.Length;

            var randomBytes = new byte[8];
            Random.NextBytes(randomBytes);

            var mask = string.Empty;
            foreach (var number in randomBytes)
                mask += number.ToString("X2");

            // Each copy holds 16 mask characters, and textLength / 16 + 1 copies always cover
            // every text character.
            var repeatedMask = new StringBuilder().Insert(0, mask, textLength / 16 + 1).ToString();

            var cont = 0;
            var crypted = string.Empty;
            foreach (var c in text)
            {
                crypted += (c + repeatedMask[cont]).ToString(c + repeatedMask[cont] > 0xFFF ? "X6" : "X3");
                cont++;
            }

            var cTextLength = textLength.ToString("X4");

            // Layout: length digit 3, the body, 1 to 16 mask characters of padding, length digits
            // 1, 0 and 2, the mask, then the tag. For "Hi" with a mask starting "A1", 'H'+'A' =
            // 0x89 gives "089" and 'i'+'1' = 0x9A gives "09A". The length "0002" puts '2' first.
            return string.Format("{0}{1}{2}{3}{4}{5}{6}",
                cTextLength[3],
                crypted + mask.Substring(0, 16 - textLength * 3 % 16),
                cTextLength[1],
                cTextLength[0],
                cTextLength[2],
                mask,
                GetHashIdCoded(Id).ToString("X2"));
        }

        internal override string Decode(string encoded, string secret)
        {
            encoded = encoded.Substring(0, encoded.Length - 2);

            var encodedLength = encoded.Length;

            // Reassembles length digits 0, 1, 2 from the three characters just before the mask,
            // and digit 3 from the first character.
            var decryptedTextLength = int.Parse(encoded[encodedLength - 18] + "" + encoded[encodedLength - 19] + "" + encoded[encodedLength - 17] + "" + encoded[0], NumberStyles.HexNumber);
            var repeatedMask = new StringBuilder().Insert(0, encoded.Substring(encodedLength - 16, 16), decryptedTextLength / 16 + 1).ToString();

            var decrypted = DecodeHexChars(encoded.Substring(1), repeatedMask, decryptedTextLength);

            if (string.IsNullOrEmpty(secret))
                return decrypted;

            var hash = ComputeHash(secret);
            var found = decrypted.LastIndexOf(hash, StringComparison.Ordinal);
            return found == -1 ? string.Empty : decrypted.Remove(found, hash.Length);
        }
    }
}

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

            var randlongs = new byte[8];
            Random.NextBytes(randlongs);

            var compare = string.Empty;
            foreach (var number in randlongs)
                compare += number.ToString("X2");

            var compare2 = new StringBuilder().Insert(0, compare, textLength / 16 + 1).ToString();

            var cont = 0;
            var crypted2 = string.Empty;
            foreach (var c in text)
            {
                crypted2 += (c + compare2[cont]).ToString(c + compare2[cont] > 0xFFF ? "X6" : "X3");
                cont++;
            }

            var cTextLength = textLength.ToString("X4");

            return string.Format("{0}{1}{2}{3}{4}{5}{6}",
                cTextLength[3],
                crypted2 + compare.Substring(0, 16 - textLength * 3 % 16),
                cTextLength[1],
                cTextLength[0],
                cTextLength[2],
                compare,
                GetHashIdCoded(Id).ToString("X2"));
        }

        internal override string Decode(string encoded, string secret)
        {
            encoded = encoded.Substring(0, encoded.Length - 2);

            var textLength = encoded.Length;

            var decryptedTextLength = int.Parse(encoded[textLength - 18] + "" + encoded[textLength - 19] + "" + encoded[textLength - 17] + "" + encoded[0], NumberStyles.HexNumber);
            var compare = new StringBuilder().Insert(0, encoded.Substring(textLength - 16, 16), decryptedTextLength / 16 + 1).ToString();

            var encodedFinal = encoded.Substring(1);

            var desencriptado2 = string.Empty;
            var start = 0;
            for (var i = 0; i < decryptedTextLength; i++)
            {
                // A value above 0xFFF is written in 6 digits, whose first 3 are below 0x30 as no 3-digit value is.
                var width = int.Parse(encodedFinal.Substring(start, 3), NumberStyles.HexNumber) < 0x30 ? 6 : 3;
                desencriptado2 += ((char)(int.Parse(encodedFinal.Substring(start, width), NumberStyles.HexNumber) - compare[i])).ToString();
                start += width;
            }

            if (string.IsNullOrEmpty(secret))
                return desencriptado2;

            var hash = ComputeHash(secret);
            var found = desencriptado2.LastIndexOf(hash, StringComparison.Ordinal);
            return found == -1 ? string.Empty : desencriptado2.Remove(found, hash.Length);
        }
    }
}

/*
 * Scrambles decimal digits reversibly without a key. The secret is ignored, and non-digit
 * characters pass through unchanged. Encode shifts each digit along a fixed permuted alphabet by
 * its position plus a value from the character sum, reverses the text, splits it into alternate
 * characters, and appends that value as a last digit. Decode takes the last digit and runs each
 * step backwards.
 */
using System;

namespace VallaLio.Seed.Cryptography
{
    internal class Hash02 : HashGenerator
    {
        private readonly char[] alphabet = { '0', '1', '5', '6', '2', '3', '4', '7', '8', '9' };

        public Hash02()
        {
            Id = 2;
        }

        internal override string Encode(string text, string secret)
        {
            if (text == null)
                return null;

            var size = text.Length;
            var str = text.ToCharArray();
            var strValue = 0;
            var crypted = string.Empty;
            var match = string.Empty;
            var alphabetLength = alphabet.Length;
            int i;

            for (i = 0; i < size; i++)
                strValue += (byte)str[i];

            // r1 is the sum of each character's low byte, mod 10. It becomes the appended digit,
            // and adding 10 % 7 = 3 to it gives the shift r2.
            var r1 = strValue % 10;
            var r2 = (alphabetLength % 7) + r1;

            for (i = 0; i < size; i++)
            {
                var p = Array.IndexOf(alphabet, str[i]);
                if (p >= 0)
                {
                    p += i + r2;
                    p %= alphabetLength;
                    str[i] = alphabet[p];
                }
            }

            Array.Reverse(str);

            // After the reversal, even indices go to match and odd indices to crypted. Even sizes
            // put the odd ones first and odd sizes the even ones. Example: "12" has sum 99, so r1
            // is 9 and r2 is 12. '1' shifts to '6' and '2' to '7', which reverse to "76" and
            // encode as "679".
            for (i = 0; i <= size; i += 2)
            {
                if (i < size)
                    match += str[i];
                if (i > 0)
                    crypted += str[i - 1];
            }

            if (size % 2 == 0)
                return crypted + match + (char)(r1 + 48);
            return match + crypted + (char)(r1 + 48);
        }

        internal override string Decode(string encoded, string secret)
        {
            if (encoded == null)
                return null;

            // An empty string makes size -1, and the indexing throws. "0", the encoding of empty
            // text, decodes to an empty string.
            var size = encoded.Length - 1;
            var digit = encoded[size];

            var t1 = size / 2;
            char[] desc1;
            char[] desc2;

            if (size % 2 == 0)
            {
                desc2 = encoded.Substring(0, t1).ToCharArray();
                desc1 = encoded.Substring(t1, t1).ToCharArray();
            }
            else
            {
                desc1 = encoded.Substring(0, (t1 + 1)).ToCharArray();
                desc2 = encoded.Substring((t1 + 1), t1).ToCharArray();
            }

            var charArrayForDecode = new char[size];
            var c1 = 1;
            for (var w = 0; w < desc1.Length; w++)
            {
                if (w < desc2.Length)
                    charArrayForDecode[c1] = desc2[w];
                charArrayForDecode[c1 - 1] = desc1[w];
                c1 += 2;
            }

            Array.Reverse(charArrayForDecode);

            var alphabetLength = alphabet.Length;
            var index = (alphabetLength % 7) + (digit - 48);
            for (var j = 0; j < size; j++)
            {
                var p = Array.IndexOf(alphabet, charArrayForDecode[j]);
                if (p >= 0)
                {
                    p -= j + index;
                    if (p < 0)
                    {
                        // Wraps a negative position: -6 becomes 10 - 6 = 4, and -10 becomes 10,
                        // which is reset to 0.
                        p = alphabetLength + (p % alphabetLength);
                        if (p == alphabetLength)
                            p = 0;
                    }
                    charArrayForDecode[j] = alphabet[p];
                }
            }

            return new string(charArrayForDecode);
        }
    }
}

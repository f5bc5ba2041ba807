/*
 * Encodes text under a required secret as Base64. The text is rotated by a random character count,
 * converted to UTF-8 and byte-swapped by Mix. Two bytes are then appended: the rotation count and
 * a check byte computed from the mixed bytes and the secret's MD5 hex. Decode verifies the check
 * byte, runs Mix again to undo it, then rotates the text back.
 */
using System;
using System.Text;

namespace VallaLio.Seed.Cryptography
{
    internal class Hash03 : HashGenerator
    {
        private static readonly Random Rand = new Random((int) DateTime.Now.Ticks);

        public Hash03()
        {
            Id = 3;
        }

        internal override string Encode(string text, string secret)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(secret))
                return string.Empty;

            var len = text.Length;
            // Random.Next excludes its upper bound, so the rotation stays below 255 and fits in
            // one byte, and texts of one or two characters are never rotated. Stepping back off a
            // low surrogate keeps a surrogate pair whole.
            var lastChar = Rand.Next(0, Math.Min(len - 1, 255));
            if (lastChar > 0 && char.IsLowSurrogate(text[lastChar]))
                lastChar--;
            text = text.Substring(lastChar) + text.Substring(0, lastChar);

            var arrByte = System.Text.Encoding.UTF8.GetBytes(text);
            arrByte = Mix(arrByte);

            var secondHex = System.Text.Encoding.UTF8.GetBytes(ComputeHash(secret));
            var encoded = new byte[arrByte.Length + 1 + 1];

            Buffer.BlockCopy(arrByte, 0, encoded, 0, arrByte.Length);
            encoded[arrByte.Length] = (BitConverter.GetBytes(lastChar))[0];
            encoded[arrByte.Length + 1] = CalcVerif(arrByte, secondHex);

            return Convert.ToBase64String(encoded);
        }

        internal override string Decode(string encoded, string secret)
        {
            var arrByte = Convert.FromBase64String(encoded);

            var len = arrByte.Length;

            if (len < 3 || string.IsNullOrEmpty(secret))
                throw GetDefaultException();

            var verif = arrByte[len - 1];
            var rot = arrByte[len - 2];
            var newByte = new byte[len - 2];
            Buffer.BlockCopy(arrByte, 0, newByte, 0, newByte.Length);

            var secondHex = System.Text.Encoding.UTF8.GetBytes(ComputeHash(secret));
            // A wrong secret or altered bytes usually change the check byte, which gives an empty
            // string rather than an exception.
            if (CalcVerif(newByte, secondHex) != verif)
                return string.Empty;

            var res = System.Text.Encoding.UTF8.GetString(Mix(newByte));
            // Undoes the rotation. "abcde" rotated by 2 was "cdeab", and moving its last 2
            // characters to the front gives "abcde".
            return res.Substring(res.Length - rot) + res.Substring(0, res.Length - rot);
        }

        private byte CalcVerif(byte[] chrText, byte[] chrSecret)
        {
            var stepFirst = 0;
            var total = 0;
            var stepSecond = 0;
            var stepThree = 0;
            var t1 = chrText.Length;
            var t2 = chrSecret.Length;

            if (t2 == 0 || t1 == 0)
                return 255;

            for (var i = 0; i < chrSecret.Length; i++)
                stepFirst += chrSecret[i];
            // The modulus ranges from 192 to 255, based on the sum of the secret's bytes.
            stepFirst = 192 + (stepFirst % 64);

            for (var i1 = 0; i1 < Math.Max(t1, t2); i1++)
            {
                total += (chrSecret[stepThree] + chrText[stepSecond]);
                stepSecond++;
                stepThree++;

                if (stepSecond >= t1) stepSecond = 0;
                if (stepThree >= t2) stepThree = 0;
            }

            return (byte)(total % stepFirst);
        }

        /// <summary>
        /// Swaps byte i with byte i + middle for i = 2, 5, 8 and so on up to middle. The two index
        /// sets never overlap, so calling Mix twice restores the array. Length 20 gives middle 9
        /// and swaps 2↔11, 5↔14 and 8↔17. Arrays shorter than 6 bytes stay unchanged. Mix works in
        /// place.
        /// </summary>
        private byte[] Mix(byte[] chrText)
        {
            var length = chrText.Length;
            var middle = (length / 2) - 1;

            for (var i = 2; i <= middle; i += 3)
            {
                var c = chrText[i];
                chrText[i] = chrText[i + middle];
                chrText[i + middle] = c;
            }
            return chrText;
        }
    }
}

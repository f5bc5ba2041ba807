/*
 * Xunit tests pinning how Crypto behaves: the exact form of its MD5 hex hashes, round trips for
 * each supported hash identifier, and the results for an unknown identifier, a wrong secret and an
 * empty secret. Several tests loop or compare two calls, because identifiers 0 and 3 add
 * randomness to the encoding.
 */
using System;
using VallaLio.Seed.Cryptography;
using Xunit;

namespace VallaLio.Seed.Tests
{
    public class CryptoTests
    {
        private const string Text = "Seed 2026-12-10";

        [Fact]
        public void ComputeHashIsUpperCaseMd5AndGetHashAppends00()
        {
            // Hashes are 32 uppercase hex digits, GetHash appends the two characters 00, and the é
            // case shows the text is hashed as UTF-8.
            Assert.Equal("5D41402ABC4B2A76B9719D911017C592", Crypto.ComputeHash("hello"));
            Assert.Equal("5D41402ABC4B2A76B9719D911017C59200", Crypto.GetHash("hello"));
            Assert.Equal("66DDCD97CFDEABB2F6FB8A999B4BC76F", Crypto.ComputeHash("é")); // MD5 of its UTF-8 bytes
        }

        [Theory]
        [InlineData("ab", "1234", "D6474F9217A4E24A7CB2424B3811CA3E00")] // hashes "1ab2x34x"
        [InlineData("1234", "ab", "EC0BA4EE4BA6978238EDAEA96C93C13200")] // hashes "a12b3xx4"
        public void GetHashOfTwoKeysPadsTheShorterAndInterleaves(string firstKey, string secondKey, string expected)
        {
            Assert.Equal(expected, Crypto.GetHash(firstKey, secondKey));
        }

        [Theory]
        [InlineData(0, Text)]
        [InlineData(1, Text)]
        [InlineData(2, Text)]
        [InlineData(3, Text)]
        [InlineData(0, "東京")] // characters above U+0FB9 take 6 hex digits
        [InlineData(1, "東京")]
        [InlineData(3, "😀!")] // the random rotation must not split the pair, 1 in 2 before the fix
        public void EncodeThenDecodeGivesTheText(int hashId, string text)
        {
            // Twenty rounds per case let the random parts of ids 0 and 3 vary, so a failure tied
            // to one random choice shows up.
            for (var i = 0; i < 20; i++)
            {
                var encoded = Crypto.Encode(text, "secret", hashId);

                Assert.NotEqual(text, encoded);
                Assert.Equal(text, Crypto.Decode(encoded, "secret", hashId));
            }
        }

        [Fact]
        public void UnknownHashIdThrows()
        {
            // Assert.Throws needs this exact type, so id 9 must raise a base Exception, not a
            // subclass.
            var exception = Assert.Throws<Exception>(() => Crypto.Encode(Text, "secret", 9));
            Assert.Equal("Invalid hash identifier", exception.Message);
        }

        [Fact]
        public void Id0MasksWithARandomKeyAndId1IsDeterministic()
        {
            var first = Crypto.Encode(Text, "secret", 0);
            var second = Crypto.Encode(Text, "secret", 0);

            Assert.NotEqual(first, second);
            Assert.Equal(Text, Crypto.Decode(second, "secret", 0));
            Assert.Equal(Crypto.Encode(Text, "secret", 1), Crypto.Encode(Text, "secret", 1));
        }

        [Fact]
        public void WrongSecretDecodesToEmpty()
        {
            // Ids 0 and 1 signal a wrong secret by returning an empty string rather than throwing.
            Assert.Equal(string.Empty, Crypto.Decode(Crypto.Encode(Text, "secret", 0), "wrong", 0));
            Assert.Equal(string.Empty, Crypto.Decode(Crypto.Encode(Text, "secret", 1), "wrong", 1));

            // Encoded once with "secret": a fresh id 3 encoding could pass a wrong secret by chance.
            const string encoded3 = "ZWUtIDItMjZkMTIwMTBTAQE=";
            Assert.Equal(Text, Crypto.Decode(encoded3, "secret", 3));
            Assert.Equal(string.Empty, Crypto.Decode(encoded3, "wrong", 3));
        }

        [Fact]
        public void EmptySecret()
        {
            Assert.Equal(Text, Crypto.Decode(Crypto.Encode(Text, string.Empty, 0), string.Empty, 0));
            Assert.Equal(Text, Crypto.Decode(Crypto.Encode(Text, string.Empty, 1), string.Empty, 1));

            var encoded3 = Crypto.Encode(Text, string.Empty, 3);
            // With an empty secret, id 3 encodes to an empty string and decoding that throws,
            // while ids 0 and 1 still round trip.
            Assert.Equal(string.Empty, encoded3);
            Assert.Throws<Exception>(() => Crypto.Decode(encoded3, string.Empty, 3));
        }
    }
}

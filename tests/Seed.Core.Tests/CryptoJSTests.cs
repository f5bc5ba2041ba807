/*
 * Xunit tests for CryptoJS: a round trip through Encode and Decode, decoding a string made by the
 * openssl command line, and rejection of empty arguments.
 */
using System;
using VallaLio.Seed.Cryptography;
using Xunit;

namespace VallaLio.Seed.Tests
{
    public class CryptoJSTests
    {
        [Fact]
        public void EncodeWritesSaltedFormatThatDecodeReads()
        {
            var encoded = CryptoJS.Encode("Seed 2026-12-10", "secret");

            // Output must begin with the same base64 prefix as OpenSSL's salted output, which the
            // openssl string in the next test also starts with.
            Assert.StartsWith("U2FsdGVkX1", encoded);
            Assert.Equal("Seed 2026-12-10", CryptoJS.Decode(encoded, "secret"));
        }

        [Fact]
        public void DecodeReadsOpenSsl()
        {
            // echo -n 'from openssl' | openssl enc -aes-256-cbc -md md5 -a -A -pass pass:pass
            Assert.Equal("from openssl", CryptoJS.Decode("U2FsdGVkX1/pR/i55WDW0IV4jz/V70Rk8Q8wjzDzzPU=", "pass"));
        }

        [Fact]
        public void EmptyValueOrPassThrows()
        {
            // Empty strings are rejected as well as null, and the exception's parameter name tells
            // which argument failed.
            Assert.Throws<ArgumentNullException>("value", () => CryptoJS.Encode(string.Empty, "pass"));
            Assert.Throws<ArgumentNullException>("pass", () => CryptoJS.Encode("value", string.Empty));
            Assert.Throws<ArgumentNullException>("value", () => CryptoJS.Decode(string.Empty, "pass"));
            Assert.Throws<ArgumentNullException>("pass", () => CryptoJS.Decode("value", string.Empty));
        }
    }
}

/*
 * Command-line demo that takes a hash identifier, a text and a secret, runs them through the
 * Crypto and CryptoJS helpers, and prints each hash, encoding and decoding. It returns 0 on
 * success, and 1 on a wrong argument count or on any thrown error.
 */
using System;
using VallaLio.Seed.Cryptography;

namespace VallaLio.Seed.Example
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Exactly three arguments are required. Any other count prints usage and exits with 1
            // before anything is parsed.
            if (args.Length != 3)
            {
                Console.WriteLine("usage: dotnet run --project examples/Seed.Example -- <hashId> <text> <secret>");
                return 1;
            }

            try
            {
                // int.Parse throws on non-numeric input, and the catch below turns that into a
                // message on stderr and exit code 1.
                var hashId = int.Parse(args[0]);
                var text = args[1];
                var secret = args[2];

                var encoded = Crypto.Encode(text, secret, hashId);
                // CryptoJS takes no identifier, so its output is the same whatever hashId is
                // given.
                var encodedJs = CryptoJS.Encode(text, secret);

                Console.WriteLine("ComputeHash: " + Crypto.ComputeHash(text));
                Console.WriteLine("GetHash: " + Crypto.GetHash(text));
                Console.WriteLine("GetHash(text, secret): " + Crypto.GetHash(text, secret));
                Console.WriteLine("Encode: " + encoded);
                Console.WriteLine("Decode: " + Crypto.Decode(encoded, secret, hashId));
                Console.WriteLine("CryptoJS.Encode: " + encodedJs);
                Console.WriteLine("CryptoJS.Decode: " + CryptoJS.Decode(encodedJs, secret));
                return 0;
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception.Message);
                return 1;
            }
        }
    }
}

/*
 * Shared base for the numbered encoding schemes. GetHashGenerator finds the concrete subclasses in
 * the loaded assemblies once. It then builds instances until one's Id matches the request, trying
 * the last matched type first. The class also holds the tag that Hash00 and Hash01 append, their
 * shared hex-value reader, the common exception, and the MD5 hex hash used for secrets.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;

namespace VallaLio.Seed.Cryptography
{
    internal abstract class HashGenerator
    {
        private static readonly object Locker = new object();
        private static List<Type> hashTypes = null;
        private static Type lastHashType = null;

        internal int Id { get; set; }

        /// <summary>
        /// Puts the id's low two bits into the top two bits of a byte and keeps its low six bits.
        /// Ids 0, 1, 2 and 3 give 0x00, 0x41, 0x82 and 0xC3.
        /// </summary>
        internal static int GetHashIdCoded(int hashId)
        {
            return ((hashId & 3) << 0x6) + (hashId & 0x3F);
        }

        internal abstract string Encode(string text, string secret);

        internal abstract string Decode(string encoded, string secret);

        internal static HashGenerator GetHashGenerator(int hashId)
        {
            lock (Locker)
            {
                // The scan runs on the first call only and covers just the assemblies loaded by
                // then.
                if (hashTypes == null)
                {
                    hashTypes = new List<Type>();
                    try
                    {
                        var hashType = typeof(HashGenerator);
                        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                        {
                            Type[] assemblyTypes = null;
                            try
                            {
                                // An assembly whose types fail to load is skipped whole.
                                assemblyTypes = assembly.GetTypes();
                            }
                            catch (ReflectionTypeLoadException)
                            {
                            }
                            if (assemblyTypes != null)
                            {
                                foreach (var type in assemblyTypes)
                                {
                                    if (hashType.IsAssignableFrom(type) && !type.IsInterface && !type.IsAbstract)
                                        hashTypes.Add(type);
                                }
                            }
                        }
                    }
                    catch
                    {
                        throw GetDefaultException();
                    }
                }
            }

            // Each call creates a new instance through the parameterless constructor just to read
            // Id. Caching the type skips the loop when the same id repeats. An unknown id throws
            // "Invalid hash identifier".
            if (lastHashType != null)
            {
                var hashGenerator = (HashGenerator)Activator.CreateInstance(lastHashType);
                if (hashGenerator.Id.Equals(hashId))
                    return hashGenerator;
            }

            foreach (var last in hashTypes)
            {
                var hashGenerator = (HashGenerator)Activator.CreateInstance(last);
                if (hashGenerator.Id.Equals(hashId))
                {
                    lock (Locker)
                    {
                        lastHashType = last;
                    }

                    return hashGenerator;
                }
            }

            throw GetDefaultException();
        }

        /// <summary>
        /// Reads decryptedTextLength values from the start of encodedFinal, subtracting mask
        /// character i from value i, and ignores anything after them. "08909A" with mask "A1" gives
        /// 0x89 - 'A' = 'H' and 0x9A - '1' = 'i'.
        /// </summary>
        internal static string DecodeHexChars(string encodedFinal, string repeatedMask, int decryptedTextLength)
        {
            var decrypted = string.Empty;
            var start = 0;
            for (var i = 0; i < decryptedTextLength; i++)
            {
                // A value above 0xFFF is written in 6 digits, whose first 3 are below 0x30 as no 3-digit value is.
                var width = int.Parse(encodedFinal.Substring(start, 3), NumberStyles.HexNumber) < 0x30 ? 6 : 3;
                decrypted += ((char)(int.Parse(encodedFinal.Substring(start, width), NumberStyles.HexNumber) - repeatedMask[i])).ToString();
                start += width;
            }

            return decrypted;
        }

        internal static Exception GetDefaultException()
        {
            return new Exception("Invalid hash identifier");
        }

        internal static string ComputeHash(string text)
        {
            // Returns the MD5 digest of the UTF-8 bytes as 32 uppercase hex digits, with the
            // dashes that BitConverter places between bytes removed.
            var hash = new MD5CryptoServiceProvider();

            var textBytes = System.Text.Encoding.UTF8.GetBytes(text);
            var result = BitConverter.ToString(hash.ComputeHash(textBytes)).Replace("-", string.Empty);

            hash.Dispose();
            return result;
        }
    }
}

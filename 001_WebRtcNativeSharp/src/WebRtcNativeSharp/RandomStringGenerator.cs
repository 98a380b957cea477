/*
 * Produces random strings of uppercase letters A to Z, using one Random per thread seeded from a
 * shared Random under a lock, so no Random instance is used by two threads at once.
 */
using System;

namespace WebRtcNativeSharp
{
    internal static class RandomStringGenerator
    {
        private static Random _globalRnd = new Random();
        private static System.Threading.ThreadLocal<Random> _localRnd = new System.Threading.ThreadLocal<Random>(() =>
        {
            int seed;
            lock (_globalRnd)
            {
                seed = _globalRnd.Next();
            }
            return new Random(seed);
        });

        public static string NextString(int length)
        {
            char[] chars = new char[length];
            for (int i = 0; i < length; i++)
            {
                chars[i] = NextChar();
            }
            return new string(chars);
        }

        public static char NextChar()
        {
            // Next(65, 91) excludes the upper bound, so codes run from 65 ('A') to 90 ('Z').
            return (char)_localRnd.Value.Next(65, 91);
        }
    }
}

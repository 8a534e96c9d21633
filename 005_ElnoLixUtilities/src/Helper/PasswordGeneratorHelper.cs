/*
 * Builds eight-character passwords from fixed character sets, drawing each index from a
 * cryptographic generator through the private Next extension. The set for each position is chosen
 * by its index in a repeating pattern, so every password has the same shape. The letter sets leave
 * out lowercase l and uppercase I.
 */
using System;
using System.Security.Cryptography;

namespace ElnoLix.Utilities.Helper
{
    public static class PasswordGeneratorHelper
    {
        public static string GeneratePassword()
        {
            var size = 8;
            string lowerCase = "abcdefghijkmnopqrstuvwxyz";
            string upperCase = "ABCDEFGHJKLMNOPQRSTUVWXYZ";
            string numbers = "0123456789";

            char[] res = new char[size];
            RandomNumberGenerator rnd = RandomNumberGenerator.Create();

            // Positions cycle digit, uppercase, lowercase: indexes 0, 3 and 6 are digits, 1, 4 and
            // 7 are uppercase, and 2 and 5 are lowercase.
            for (int i = 0; i < size; i++)
            {
                if (i % 3 == 0)
                {
                    res[i] = numbers[rnd.Next(0, numbers.Length)];
                }
                else if (i % 3 == 1)
                {
                    res[i] = upperCase[rnd.Next(0, upperCase.Length)];
                }
                else
                {
                    res[i] = lowerCase[rnd.Next(0, lowerCase.Length)];
                }
            }

            return new string(res);
        }

        public static string GenerateAlphanumericPassword()
        {
            var size = 8;
            string lowerCase = "abcdefghijkmnopqrstuvwxyz";
            string upperCase = "ABCDEFGHJKLMNOPQRSTUVWXYZ";
            string numbers = "0123456789";
            string alphanumericSpecial = "!@#$%^&*(){}|";

            char[] res = new char[size];
            RandomNumberGenerator rnd = RandomNumberGenerator.Create();

            // Here the cycle has four steps: indexes 0 and 4 are digits, 1 and 5 are uppercase, 2
            // and 6 come from the special set, and 3 and 7 are lowercase.
            for (int i = 0; i < size; i++)
            {
                if (i % 4 == 0)
                {
                    res[i] = numbers[rnd.Next(0, numbers.Length)];
                }
                else if (i % 4 == 1)
                {
                    res[i] = upperCase[rnd.Next(0, upperCase.Length)];
                }
                else /* special characters */if (i % 4 == 2)
                {
                    res[i] = alphanumericSpecial[rnd.Next(0, alphanumericSpecial.Length)];
                }
                else
                {
                    res[i] = lowerCase[rnd.Next(0, lowerCase.Length)];
                }
            }

            return new string(res);
        }

        /// <summary>
        /// Returns a value in [minValue, maxValue) by rejection sampling, discarding readings at or
        /// above the largest multiple of range so the final modulo has no bias.
        /// </summary>
        private static int Next(this RandomNumberGenerator rng, int minValue, int maxValue)
        {
            uint range = (uint)(maxValue - minValue);
            // For range 10, limit is 10 * 429496729 = 4294967290, so only the six values
            // 4294967290 to 4294967295 are redrawn.
            uint limit = range * (uint.MaxValue / range);
            byte[] buffer = new byte[4];
            uint value;
            do
            {
                rng.GetBytes(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
            }
            while (value >= limit);

            return (int)(minValue + value % range);
        }
    }
}

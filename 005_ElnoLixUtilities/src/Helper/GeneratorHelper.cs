using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace ElnoLix.Utilities.Helper
{
    public static class GeneratorHelper
    {
        const string uppercase = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        const string lowercase = "abcdefghijklmnopqrstuvwxyz";

        const string digits = "0123456789";

        const string special = @"!@#$%^*()-_=+[]{}|;:,.?"; // Note: No quote (') and space

        public static string GenerateUniqueIdentifier()
        {
            //Random
            var number = Guid.NewGuid().ToString("N");
            // Six hex chars, the UTC tick count, then the last four hex chars of a new Guid.
            return $"{number.Substring(0, 6)}{DateTime.UtcNow.Ticks}{number.Substring(28)}";
        }

        public static string GeneratePassword(int passwordLength, bool includeSpecialChars, bool disallowSpecialAtEdges = false)
        {
            var allowedChars = uppercase + lowercase + digits;
            var allowedCharsWithoutSpecial = allowedChars;
            if (includeSpecialChars)
            {
                allowedChars += special;
            }
        
            using (var rand = new RNGCryptoServiceProvider())
            {
                var password = new char[passwordLength];
                var bytes = new byte[passwordLength];
        
                // Generate one byte for each char we need.
                rand.GetBytes(bytes);
        
                var requiredChars = new List<char>();
                var single = new byte[1];
        
                // Guarantee one uppercase
                rand.GetBytes(single);
                // byte % 26 is not uniform: 256 is not a multiple of 26, so the first letters come
                // up slightly more often. The same bias applies to every modulo pick here.
                requiredChars.Add(uppercase[single[0] % uppercase.Length]);
        
                // Guarantee one lowercase
                rand.GetBytes(single);
                requiredChars.Add(lowercase[single[0] % lowercase.Length]);
        
                // Guarantee one digit
                rand.GetBytes(single);
                requiredChars.Add(digits[single[0] % digits.Length]);
        
                // Guarantee one special char, placed first so it gets a non-edge index
                if (includeSpecialChars)
                {
                    rand.GetBytes(single);
                    // Inserted at the front so the special char takes its slot before the other
                    // required chars. Only the edge indices are barred from it, so it can still
                    // find a place.
                    requiredChars.Insert(0, special[single[0] % special.Length]);
                }
        
                // The check runs after the required chars are chosen, so the minimum is 3, or 4
                // with special chars. A zero length throws here.
                if (passwordLength < requiredChars.Count) throw new ArgumentException($"Length must be at least {requiredChars.Count}.");
        
                // Turn the bytes into the allowed chars.
                for (int i = 0; i < passwordLength; i++)
                {
                    password[i] = allowedChars[bytes[i] % allowedChars.Length];
                }
        
                if (disallowSpecialAtEdges && includeSpecialChars)
                {
                    // Replace first and last chars with non-special chars
                    rand.GetBytes(single);
                    // A length of 1 would write the same slot twice, but the check above already
                    // rejects it.
                    password[0] = allowedCharsWithoutSpecial[single[0] % allowedCharsWithoutSpecial.Length];
                    rand.GetBytes(single);
                    password[passwordLength - 1] = allowedCharsWithoutSpecial[single[0] % allowedCharsWithoutSpecial.Length];
                }
        
                // Generate another array of random bytes
                rand.GetBytes(bytes);
                // Create the "mask" for shuffling - this will be essentially random sequence of indices
                var passwordIndices = Enumerable.Range(0, passwordLength).ToList();
                // This is a shuffle by random byte key. Equal keys keep their original order, so
                // the result is not perfectly uniform.
                var shufflingOrder = passwordIndices.OrderBy(i => bytes[i]).ToList();
        
                // Go through the current sequence of indices and assign the index placed in random order from the mask, but skip restricted ones
                // In this way, there is always exactly 1 non-restricted index per each required symbol, so we will not run out of option with no conflicts.
                var indicesTaken = new HashSet<int>();
                // Every required char gets a distinct index. If the length is at least 4 with
                // special chars, a non-edge slot is left for the special char.
                foreach (var requiredChar in requiredChars)
                {
                    var isSpecialChar = special.Contains(requiredChar);
                    foreach (var index in shufflingOrder)
                    {
                        if (indicesTaken.Contains(index)) continue;
        
                        var isFirstChar = index == 0;
                        var isLastChar = index == passwordLength - 1;
                        if (isSpecialChar && disallowSpecialAtEdges && (isFirstChar || isLastChar)) continue;
        
                        password[index] = requiredChar;
                        indicesTaken.Add(index);
                        break;
                    }
                }
        
                return new string(password);
            }
        }
    }
}

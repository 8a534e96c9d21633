using System;

namespace ElnoLix.Utilities.Helper
{
    public static class DecimalHelper
    {
        /// <summary>
        /// Truncates (rounds down) the specified <see cref="decimal"/> number to the specified number of decimal places.
        /// </summary>
        /// <param name="decimalPlaces">Number of decimal places to keep.</param>
        public static decimal RoundDown(this decimal number, int decimalPlaces)
        {
            // Math.Pow works in double, so the multiplier is exact only for small decimalPlaces.
            // Example: 2 gives 100, and 1.239 becomes 123 / 100 = 1.23.
            decimal multiplier = Convert.ToDecimal(Math.Pow(10, decimalPlaces));
            // Floor moves negatives away from zero: -1.239 becomes -1.24, not -1.23.
            return Math.Floor(number * multiplier) / multiplier;
        }
    }
}

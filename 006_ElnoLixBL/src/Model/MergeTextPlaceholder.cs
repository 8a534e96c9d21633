/*
 * Merge placeholder pairing a placeholder name with a sequence of text values, both set once in
 * the constructor and read-only afterwards.
 */
using ElnoLix.BL.Model.Contracts;
using System.Collections.Generic;

namespace ElnoLix.BL.Model
{
    public class MergeTextPlaceholder : IMergePlaceholder
    {
        public string PlaceholderName { get; }
        public IEnumerable<string> Values { get; }

        public MergeTextPlaceholder(string placeholderName, IEnumerable<string> values)
        {
            this.PlaceholderName = placeholderName;
            this.Values = values;
        }
    }
}

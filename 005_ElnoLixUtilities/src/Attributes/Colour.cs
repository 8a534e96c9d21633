using System;

namespace ElnoLix.Utilities.Attributes
{
    /// <summary>
    /// Marks a member with the colour it is shown in, kept as the string it is given.
    /// </summary>
    public class Colour : Attribute
    {
        public Colour(string value)
        {
            this.Value = value;
        }

        public string Value { get; private set; }
    }
}

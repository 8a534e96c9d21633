using System;

namespace ElnoLix.Utilities.Attributes
{
    /// <summary>
    /// Marks a member with the placeholder token it stands for, kept as the string it is given.
    /// </summary>
    public class NotificationField : Attribute
    {
        public NotificationField(string value)
        {
            this.Value = value;
        }

        public string Value { get; private set; }
    }
}

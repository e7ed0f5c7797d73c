using System;
using System.ComponentModel;

namespace Renmeza.Torridon.LookAndFeel
{
    /// <summary>
    /// Text shown to the user for enum values.
    /// </summary>
    public static class EnumHandler
    {
        /// <summary>
        /// The value's [Description] text, or its name when it has none.
        /// </summary>
        public static string GetDescriptionFromEnum(Enum Value)
        {
            var field = Value.GetType().GetField(Value.ToString());
            var attributes = field == null ? null : (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes != null && attributes.Length > 0 ? attributes[0].Description : Value.ToString();
        }
    }
}

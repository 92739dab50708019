using System;
using System.Reflection;

namespace Mitano.Common
{
    /// <summary>
    /// Reads the text given to an enum value by its StringValue attribute.
    /// </summary>
    public static class StringEnum
    {
        /// <summary>
        /// The value's StringValue text, or its name when it has none.
        /// </summary>
        public static string GetStringValue(Enum Value)
        {
            FieldInfo field = Value.GetType().GetField(Value.ToString());
            if (field != null)
            {
                StringValueAttribute[] attributes = (StringValueAttribute[])field.GetCustomAttributes(typeof(StringValueAttribute), false);
                if (attributes.Length > 0)
                    return attributes[0].Value;
            }
            return Value.ToString();
        }
    }
}

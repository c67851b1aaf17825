using System;
using System.Collections.Generic;
using System.Reflection;

namespace Telnolor.HiddenHeart.GameHUD
{
    /// <summary>
    /// Reads the <see cref="StringValueAttribute"/> of an enum member.
    /// </summary>
    public static class StringValueExtensions
    {
        // Looked up once per member.
        private static readonly Dictionary<Enum, string> _Cache = new Dictionary<Enum, string>();

        /// <summary>
        /// The StringValue given to the member, e.g. eQuickMenuIcon.Shop gives "QuickIcon_Shop".
        /// A member without one (or a value that is no single member) gives its name, as
        /// ToString() does. Null gives an empty string.
        /// </summary>
        public static string ToStringValue(this Enum value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            string result;
            lock (_Cache)
            {
                if (_Cache.TryGetValue(value, out result))
                {
                    return result;
                }
            }

            result = value.ToString();
            FieldInfo field = value.GetType().GetField(result, BindingFlags.Public | BindingFlags.Static);
            if (field != null)
            {
                StringValueAttribute[] attributes = (StringValueAttribute[])field.GetCustomAttributes(typeof(StringValueAttribute), false);
                if (attributes.Length > 0 && attributes[0].Value != null)
                {
                    result = attributes[0].Value;
                }
            }

            lock (_Cache)
            {
                _Cache[value] = result;
            }
            return result;
        }
    }
}

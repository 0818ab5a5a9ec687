/*
 * Flag test: true when every bit of findItem is set in source, e.g. 6 contains 2; zero always
 * matches.
 */
using System;

namespace Client.Components.Utilities {
    internal static class EnumHelper {
        public static bool FindFromEnum<TEnum>(this TEnum source, TEnum findItem) where TEnum : Enum, IConvertible {
            var value = source.ToInt64(null);
            var toFindValue = findItem.ToInt64(null);

            return (value & toFindValue) == toFindValue;  
        }
    }
}

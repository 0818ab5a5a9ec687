// Stands in for DevExpress Blazor: small helpers shared by the stand-in components (classes, styles, field paths, value conversion).
using System.ComponentModel;
using System.Globalization;
using System.Text;
using Microsoft.AspNetCore.Components;

namespace DevExpress.Blazor
{
    internal static class Ui
    {
        public const string Input = "border-0 bg-transparent flex-grow-1 w-100 p-0";

        public static string Css(params string[] classes) => string.Join(" ", classes.Where(c => !string.IsNullOrWhiteSpace(c)));

        /// <summary>Pairs of CSS property and value; pairs with an empty value are left out.</summary>
        public static string Style(params string[] pairs)
        {
            var sb = new StringBuilder();
            for (int i = 0; i + 1 < pairs.Length; i += 2)
                if (!string.IsNullOrEmpty(pairs[i + 1])) sb.Append(pairs[i]).Append(':').Append(pairs[i + 1]).Append(';');
            return sb.ToString();
        }

        public static string NewId() => "dx" + Guid.NewGuid().ToString("N")[..12];

        public static Task Focus(ElementReference element) => element.Context == null ? Task.CompletedTask : element.FocusAsync().AsTask();

        /// <summary>Reads a property or field path such as "master.kod" or "Value.Item1".</summary>
        public static object Field(object item, string path)
        {
            foreach (var name in path.Split('.'))
            {
                if (item == null) return null;
                var type = item.GetType();
                var prop = type.GetProperty(name);
                item = prop != null ? prop.GetValue(item) : type.GetField(name)?.GetValue(item);
            }
            return item;
        }

        public static T As<T>(object value)
        {
            if (value is T t) return t;
            if (value == null) return default;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)(type == typeof(string) ? value.ToString() : Convert.ChangeType(value, type, CultureInfo.CurrentCulture));
        }

        /// <summary>Formats with a .NET format string ("N2", "d", "{0:...}"); falls back to ToString.</summary>
        public static string Format(object value, string format)
        {
            if (value == null || string.IsNullOrEmpty(format)) return value?.ToString();
            try { return format.Contains("{0") ? string.Format(CultureInfo.CurrentCulture, format, value) : value is IFormattable f ? f.ToString(format, CultureInfo.CurrentCulture) : value.ToString(); }
            catch (FormatException) { return value.ToString(); }
        }

        /// <summary>Parses typed text into T in the current culture; numbers may carry group separators, "%" or the currency symbol.</summary>
        public static bool TryParse<T>(string text, out T value)
        {
            value = typeof(T) == typeof(string) ? (T)(object)(text ?? "") : default;
            if (string.IsNullOrWhiteSpace(text) || typeof(T) == typeof(string)) return true;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type == typeof(decimal) || type == typeof(Int128) || type.IsPrimitive && type != typeof(bool) && type != typeof(char))
            {
                var nf = NumberFormatInfo.CurrentInfo;
                text = text.Replace(nf.CurrencySymbol, "").Replace(nf.PercentSymbol, "").Replace(nf.NumberGroupSeparator, "").Trim();
            }
            try { value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.CurrentCulture, text); return true; }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is NotSupportedException || e.InnerException is FormatException || e.InnerException is OverflowException) { return false; }
        }
    }
}

/*
 * Extension helpers for a JSON deep copy and for week bounds.
 */
using Newtonsoft.Json;

namespace Client.Utilities
{
    public static class Extensions
    {
        /// <summary>
        /// Deep copy through JSON.
        /// </summary>
        public static T CloneObject<T>(this T source) => source == null ? default : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));

        /// <summary>
        /// Steps back to the week start and drops the time; for example, Sunday with Monday first
        /// gives (7 + 0 - 1) % 7 = 6 days back.
        /// </summary>
        public static DateTime StartOfWeek(this DateTime date, DayOfWeek first) => date.Date.AddDays(-(7 + (date.DayOfWeek - first)) % 7);

        public static DateTime EndOfWeek(this DateTime date, DayOfWeek first) => date.StartOfWeek(first).AddDays(6);
    }
}
